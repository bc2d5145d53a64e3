/*
 * Holds the shared constants: notification kinds, message names, settings flags, cache and theme
 * keys, backend and map settings, image sizes and wizard file names. Code that writes a key and
 * code that reads it must use the same constant, because a different string points at a different
 * entry without raising an error.
 */
namespace Dorridex
{
    /// <summary>
    /// Ordinals follow declaration order, so inserting a member shifts the numeric value of every
    /// later one.
    /// </summary>
    public enum NotificationType
    {
        NewChallenge,
        NewAnswer,
        NewChatUser,
        NewMessage,
        DorridexMessage
    }

	public static class Constants
	{
		/// <summary>
		/// Message names; each value is spelled the same as its constant.
		/// </summary>
		public static class Messages
		{
            public const string AppResumed = "AppResumed";
            public const string NotificationReceived = "NotificationReceived";
            public const string UserLoggedIn = "UserLoggedIn";
            public const string UserLoggedOut = "UserLoggedOut";
            public const string ChallengeViewed = "ChallengeViewed";
            public const string DetailSent = "DetailSent";
            public const string DetailViewed = "DetailViewed";
            public const string ChatMessageViewed = "ChatMessageViewed";
		} 

		/// <summary>
		/// Keys that record whether a wizard has already been shown.
		/// </summary>
		public static class Settings
		{
            public const string CreateProfileWizardAlreadyShowed = "CreateProfileWizardAlreadyShowed";
            public const string ChallengeSentWizardAlreadyShowed = "ChallengeSentWizardAlreadyShowed";
		}

		/// <summary>
		/// Keys for cached values passed between screens: user lists, screen metrics, images in
		/// progress, selected users, the last known location, tips seen and reload flags.
		/// </summary>
		public static class CacheKeys
		{
            public const string LocalUsers = "LocalUsers";
            public const string WorldUsers = "WorldUsers";

            public const string ScreenWidth = "ScreenWidth";
            public const string ScreenHeight = "ScreenHeight";
            public const string ScreenDensity = "ScreenDensity";

            public const string UserImageStream = "UserImageStream";
            public const string OriginalImage = "OriginalImage";
            public const string CroppedImage = "CroppedImage";
            public const string TempUser = "TempUser";
            public const string SelectedUserForChallenge = "SelectedUserForChallenge";
            public const string ChallengeRespondImage = "ChallengeRespondImage";

            public const string UserChallengeToAnswer = "UserChallengeToAnswer";

            public const string ChatUser = "ChatUser";

            public const string UserLastKnownLocation = "UserLastKnownLocation";
            public const string UserLastKnownLocationId = "UserLastKnownLocationId";
            public const string UserLastKnownLocationTimestamp = "UserLastKnownLocationTimestamp";
            public const string UserHasSeenFirstUseTip = "UserHasSeenFirstUseTip";
            public const string UserHasSeenPicSelectionTip = "UserHasSeenPicSelectionTip";
            /// <summary>
            /// Unlike the other keys, these three values end with an underscore, so any key built
            /// by appending text to them keeps that separator.
            /// </summary>
            public const string UserHasSeenJustSignedUpTip = "UserHasSeenJustSignedUpTip_";
            public const string ShouldShowUserFirstChallengeSentTip = "ShouldShowUserFirstChallengeSentTip_";
            public const string UserHasSeenFirstChallengeSentTip = "UserHasSeenFirstChallengeSentTip_";
            /// <summary>
            /// One reload flag per list: world profiles, local profiles, user challenges and chat
            /// messages.
            /// </summary>
            public const string ShouldReloadWorldProfiles = "ShouldReloadWorldProfiles";
            public const string ShouldReloadLocalProfiles = "ShouldReloadLocalProfiles";
            public const string ShouldReloadUserChallenges = "ShouldReloadUserChallenges";
            public const string ShouldReloadChatMessages = "ShouldReloadChatMessages";                      
		}

		/// <summary>
		/// Resource names for theme colors and styles.
		/// </summary>
		public static class ThemeKeys
		{
			public const string MainPageButtonUnselectedColor = "MainPageButtonUnselectedColor";
			public const string MainPageButtonSelectedColor = "MainPageButtonSelectedColor";
			public const string TabUnselectedColor = "TabUnselectedColor";
			public const string TabSelectedColor = "TabSelectedColor";
			public const string TitleColor = "TitleColor";
			public const string InactiveColor = "InactiveColor";

			/// <summary>
			/// The value differs from the constant name, and lookups use the value,
			/// ProfileInfoFilledColor.
			/// </summary>
			public const string ProfileFilledColor = "ProfileInfoFilledColor";
			/// <summary>
			/// Has the same value as MainPageButtonUnselectedColor, so both constants resolve to
			/// one theme resource; changing either value separates them.
			/// </summary>
			public const string ProfileUnfilledColor = "MainPageButtonUnselectedColor";

            public const string UnselectedChallengeBackground = "UnselectedChallengeBackground"; 
            public const string UnselectedAlreadyAskedChallengeBackground = "UnselectedAlreadyAskedChallengeBackground";
            public const string SelectedChallengeBackground = "SelectedChallengeBackground";
			public const string MainFontColor = "MainFontColor";

			public const string ChatUserListBackgroundColor = "ChatUserListBackgroundColor";
			public const string ChatUserListNewMessageBackgroundColor = "ChatUserListNewMessageBackgroundColor";

			public const string PaginationCircleStyle = "PaginationCircleStyle";
            public const string CurrentPaginationCircleStyle = "CurrentPaginationCircleStyle";

			public const string ChatMessageListMeBackgroundColor = "ChatMessageListMeBackgroundColor";
			public const string ChatMessageListOtherBackgroundColor = "ChatMessageListOtherBackgroundColor";
		}

        /// <summary>
        /// Key names for pairing a user with a location.
        /// </summary>
        public static class UserLocationKeys
        {
            public const string User = "User";
            public const string Location = "Location";
        }
		#region Services

		/// <summary>
		/// Parse REST endpoint for installation records.
		/// </summary>
		public static class ParseREST
		{
			public const string IntstallationURI = "https://api.parse.com/1/installations";

		}

		/// <summary>
		/// Base address of the Parse server and the application keys for each client type, followed
		/// by the map keys for each platform.
		/// </summary>
		public const string Server = "https://parse-server.example/1/";
		public const string ApplicationIDKey = "YOUR_PARSE_APPLICATION_ID";
		public const string DotNetKey = "YOUR_PARSE_DOTNET_KEY";
		public const string RESTKey = "YOUR_PARSE_REST_KEY";
		public const string AndroidKey = "YOUR_PARSE_ANDROID_KEY";

		public const string MapsiOSKey = "YOUR_MAPS_IOS_KEY";
		public const string MapsAndroidKey = "YOUR_MAPS_ANDROID_KEY";

		public const int LocalDistance = 15;

		public const int CroppingBoxHeight = 150;
		public const double CroppingWidthRatio = 2.08194;

		public const int CameraIntentRequestCode = 1;
        /// <summary>
        /// A format string with one placeholder; string.Format with "42" gives Dorridex_42.jpg.
        /// </summary>
        public const string CameraFileName = "Dorridex_{0}.jpg";
        /// <summary>
        /// A format string with two placeholders; string.Format with "a" and "b" gives a_b.jpg.
        /// </summary>
        public const string ParseImageFileFileName = "{0}_{1}.jpg";
        public const int ChallengesPerPage = 99999;
        public const string AppIdentifier = "com.dorridex-app";

        /// <summary>
        /// Target bitmap width and height, and a JPEG quality of 80 on the 0 to 100 JPEG scale.
        /// </summary>
        public const int BitmapWidth = 1245;
        public const int BitmapHeight = 597;
        public const int BitmapJpegQuality = 80;


		public static class UserKeys
		{
            public const string DefaultImage = "DefaultImage";
		}
		#endregion

        #region Wizard
        /// <summary>
        /// Names of the XML files that define each wizard.
        /// </summary>
        public static class WizardFiles
        {
            public const string StartUnlogedinWizard = "StartUnlogedinWizard.xml";
            public const string ChallengeSentWizard = "ChallengeSentWizard.xml";
            public const string FinishRegistrationWizard = "FinishRegistrationWizard.xml";
            public const string StartProfileWizard = "StartProfileWizard.xml";
        }
        #endregion
    }
}
