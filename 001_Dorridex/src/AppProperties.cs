/*
 * Exposes app-wide settings and flags as static properties backed by
 * Application.Current.Properties, the Xamarin.Forms dictionary that the app persists between runs.
 * Every getter reads through SafeGet, so an absent key yields the type's default rather than an
 * exception, and every setter writes the key directly. Some tip flags are keyed per signed-in user
 * by appending the Parse user's Id, so they need a current user to be read or written.
 */
namespace Dorridex
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq.Expressions;

    using Models;
	using Xamarin.Forms;

	public static class AppProperties
	{
        public static GeoPoint UserLastKnownLocation
		{
            // Until a value has been stored this returns default(GeoPoint), so callers must handle
            // that case.
            get { return Application.Current.Properties.SafeGet<GeoPoint>("UserLastKnownLocation"); }
            set { Application.Current.Properties["UserLastKnownLocation"] = value; }
		}

        public static string UserLastKnownLocationId
        {
            get { return Application.Current.Properties.SafeGet<string>("UserLastKnownLocationId"); }
            set { Application.Current.Properties["UserLastKnownLocationId"] = value; }
        }

        /// <summary>
        /// Read live from the current culture on each access rather than stored; an English culture
        /// gives "en".
        /// </summary>
        public static string GetUserPhoneLanguage
        {
            get { return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName; }
        }

        public static DateTime UserLastKnownLocationTimestamp
        {
            // Returns DateTime.MinValue until a timestamp has been stored.
            get { return Application.Current.Properties.SafeGet<DateTime>("UserLastKnownLocationTimestamp"); }
            set { Application.Current.Properties["UserLastKnownLocationTimestamp"] = value; }
        }

        public static bool UserHasSeenPicSelectionTip
        {
            get { return Application.Current.Properties.SafeGet<bool>("UserHasSeenPicSelectionTip"); }
            set { Application.Current.Properties["UserHasSeenPicSelectionTip"] = value; }
        }

        public static bool ShowUserHasSeenJustSignedUpTip
		{
			// With no signed-in user this is false without touching the dictionary; otherwise the
			// key is suffixed with the user's Id, so for Id "abc" it reads
			// "UserHasSeenJustSignedUpTip_abc" and each account keeps its own flag.
			get { return AppServices.Parse.CurrentUser != null && Application.Current.Properties.SafeGet<bool>("UserHasSeenJustSignedUpTip_" + AppServices.Parse.CurrentUser.Id); }
            set 
            { 
                // Writes are dropped while no user is signed in, so a value set before sign-in is
                // not kept.
                if(AppServices.Parse.CurrentUser != null)
                {
                    Application.Current.Properties["UserHasSeenJustSignedUpTip_" + AppServices.Parse.CurrentUser.Id] = value; 
                }                   
            }
		}

		public static bool ShouldShowUserFirstChallengeSentTip
		{
			get { return AppServices.Parse.CurrentUser != null && Application.Current.Properties.SafeGet<bool>("ShouldShowUserFirstChallengeSentTip_" + AppServices.Parse.CurrentUser.Id); }
            set 
            { 
                if(AppServices.Parse.CurrentUser != null)
                {
                    Application.Current.Properties["ShouldShowUserFirstChallengeSentTip_" + AppServices.Parse.CurrentUser.Id] = value; 
                }
            }
		}

        public static bool UserHasSeenFirstChallengeSentTip
        {
            get { return AppServices.Parse.CurrentUser != null && Application.Current.Properties.SafeGet<bool>("UserHasSeenFirstChallengeSentTip_" + AppServices.Parse.CurrentUser.Id); }
            set 
            {
                if(AppServices.Parse.CurrentUser != null)
                {
                    Application.Current.Properties["UserHasSeenFirstChallengeSentTip_" +AppServices.Parse.CurrentUser.Id] = value; 
                } 
            }
        }

	    /// <summary>
	    /// The ShouldReload flags below are plain global booleans that read as false until
	    /// something sets them.
	    /// </summary>
	    public static bool ShouldReloadWorldProfiles
	    {
            get { return Application.Current.Properties.SafeGet<bool>("ShouldReloadWorldProfiles"); }
            set { Application.Current.Properties["ShouldReloadWorldProfiles"] = value; }
		}

        public static bool ShouldReloadLocalProfiles
        {
            get { return Application.Current.Properties.SafeGet<bool>("ShouldReloadLocalProfiles"); }
            set { Application.Current.Properties["ShouldReloadLocalProfiles"] = value; }
        }

        public static bool ShouldReloadUserChallenges
        {
            get { return Application.Current.Properties.SafeGet<bool>("ShouldReloadUserChallenges"); }
            set { Application.Current.Properties["ShouldReloadUserChallenges"] = value; }
        }

        public static bool ShouldReloadChatMessages
        {
            get { return Application.Current.Properties.SafeGet<bool>("ShouldReloadChatMessages"); }
            set { Application.Current.Properties["ShouldReloadChatMessages"] = value; }
        }
    }

    static class DictionaryExtensions
    {
        /// <summary>
        /// Looks up key and casts the stored object to T; a missing key returns default(T), but a
        /// present value of another type makes the cast throw InvalidCastException.
        /// </summary>
        public static T SafeGet<T>(this IDictionary<string, object> source, string key)
        {
            return source.ContainsKey(key) ? (T)source[key] : default(T);
        }
    }
}
