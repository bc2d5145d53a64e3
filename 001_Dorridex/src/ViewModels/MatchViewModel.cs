/*
 * Drives a two-tab list of user profiles, one tab for users near the last known location and one
 * for users worldwide. Lists are fetched through ParseService, stored in a data cache under
 * "LocalUsers" and "WorldUsers", then read back by RefreshData, which drops the signed-in user and
 * publishes the result to the bound LocalProfiles and WorldProfiles properties. The local tab and
 * its refresh only proceed once a usable location exists, and a missing one raises an alert.
 * Picking a profile from either list starts a challenge, or shows a sign-in tip to guests. View
 * must be assigned before the commands, StartChallenge or the location check run, since they call
 * into it.
 */
using Plugin.Connectivity;
using Dorridex.Models;
using Dorridex.Services;
using Dorridex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    public class MatchViewModel : ViewModelBase
    {
        /// <summary>
        /// Created lazily on first read of ShowLocalCommand and reused afterwards; the same holds
        /// for _showWorldCommand.
        /// </summary>
        Xamarin.Forms.Command _showLocalCommand;
        Xamarin.Forms.Command _showWorldCommand;
        bool _isLocalShowing;

        /// <summary>
        /// Start as empty arrays so the "load if empty" checks in the show commands trigger a first
        /// fetch.
        /// </summary>
        IEnumerable<IUser> _localProfiles = new IUser[] { };
        IEnumerable<IUser> _worldProfiles = new IUser[] { };

        public MatchViewModel()
        {
            // The world list is what loads automatically when the screen appears; the operation id
            // is the same string LoadWorldProfilesAsync passes to ServiceOperation.
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadWorldUsers";
        }

        public MatchView View { get; set; }

        /// <summary>
        /// The four color properties are derived from IsLocalShowing only, with local and world
        /// mirrored: when local shows, the local tab gets TabSelectedColor and TitleColor while the
        /// world tab gets the unselected and inactive colors.
        /// </summary>
        public Color LocalButtonColor
        {
            get { return IsLocalShowing ? (Color)ApplicationResource["TabSelectedColor"] : (Color)ApplicationResource["TabUnselectedColor"]; }
        }

        public Color WorldButtonColor
        {
            get { return IsLocalShowing ? (Color)ApplicationResource["TabUnselectedColor"] : (Color)ApplicationResource["TabSelectedColor"]; }
        }

        public Color LocalButtonTextColor
        {
            get { return IsLocalShowing ? (Color)ApplicationResource["TitleColor"] : (Color)ApplicationResource["InactiveColor"]; }
        }

        public Color WorldButtonTextColor
        {
            get { return IsLocalShowing ? (Color)ApplicationResource["InactiveColor"] : (Color)ApplicationResource["TitleColor"]; }
        }

        public IEnumerable<IUser> LocalProfiles
        {
            get { return _localProfiles; }
            set
            {
                _localProfiles = value;
                OnPropertyChanged("LocalProfiles");
            }
        }

        public IEnumerable<IUser> WorldProfiles
        {
            get { return _worldProfiles; }
            set
            {
                _worldProfiles = value;
                OnPropertyChanged("WorldProfiles");
            }
        }

        public bool IsLocalShowing
        {
            get { return _isLocalShowing; }
            set
            {
                _isLocalShowing = value;

                // The four color properties have no setters of their own, so change notifications
                // for them must be raised here whenever the tab switches.
                OnPropertyChanged("IsLocalShowing");
                OnPropertyChanged("LocalButtonColor");
                OnPropertyChanged("WorldButtonColor");
                OnPropertyChanged("LocalButtonTextColor");
                OnPropertyChanged("WorldButtonTextColor");
            }
        }

        IUser _worldProfileSelected;
        public IUser WorldProfileSelected
        {
            get { return _worldProfileSelected; }
            set
            {
                _worldProfileSelected = value;

                // StartChallenge is async void, so the setter returns before navigation ends;
                // StartChallenge later writes null back here, which skips this branch and so
                // cannot start a second challenge.
                if (value != null)
                    StartChallenge(value);

                OnPropertyChanged("WorldProfileSelected");
            }
        }

        IUser _localProfileSelected;
        public IUser LocalProfileSelected
        {
            get { return _localProfileSelected; }
            set
            {
                _localProfileSelected = value;

                if (value != null)
                    StartChallenge(value);

                OnPropertyChanged("LocalProfileSelected");
            }
        }

        public ICommand ShowLocalCommand
        {
            get
            {
                return _showLocalCommand ?? (_showLocalCommand = new Command(async () =>
                {
                    // If no location can be obtained the tab is not switched and the lists are
                    // left untouched.
                    if (await UpdateUserLastKnownLocationIfNeededAsync())
                    {
                        // Only reload profiles if first time or explicitely requested
                        if (LocalProfiles == null || !LocalProfiles.Any() || AppProperties.ShouldReloadLocalProfiles)
                        {
                            await LoadLocalProfilesAsync();
                            AppProperties.ShouldReloadLocalProfiles = false;

                            // Analytics are sent only with a current user; null City or Country
                            // become empty strings, so a user with only a country gives a city
                            // value like ", Spain".
                            if (ParseService.CurrentUser != null)
                                await Analytics.TrackEventAsync("ShowLocal", new Dictionary<string, string>
                                {
                                    { "age", ParseService.CurrentUser.Age.ToString() },
                                    { "gender", ParseService.CurrentUser.Gender.ToString() },
                                    { "city", string.Format("{0}, {1}", ParseService.CurrentUser.City ?? "", ParseService.CurrentUser.Country ?? "") },
                                    { "device", Device.OS.ToString() }
                                });
                        }

                        // Set even when no reload happened, so switching back to an already loaded
                        // tab just flips the colors.
                        IsLocalShowing = true;
                    }
                }));
            }
        }

        public ICommand ShowWorldCommand
        {
            get
            {
                return _showWorldCommand ?? (_showWorldCommand = new Command(async () =>
                {
                    // Only reload profiles if first time or explicitely requested
                    if (WorldProfiles == null || !WorldProfiles.Any() || AppProperties.ShouldReloadWorldProfiles)
                    {
                        await LoadWorldProfilesAsync();
                        AppProperties.ShouldReloadWorldProfiles = false;

                        if (ParseService.CurrentUser != null)
                            await Analytics.TrackEventAsync("ShowWorld", new Dictionary<string, string>
                            {
                                { "age", ParseService.CurrentUser.Age.ToString() },
                                { "gender", ParseService.CurrentUser.Gender.ToString() },
                                { "city", string.Format("{0}, {1}", ParseService.CurrentUser.City ?? "", ParseService.CurrentUser.Country ?? "") },
                                { "device", Device.OS.ToString() }
                            });
                    }

                    IsLocalShowing = false;
                }));
            }
        }

        bool isRefreshingLocal;
        public bool IsRefreshingLocal
        {
            get { return isRefreshingLocal; }
            set
            {
                isRefreshingLocal = value;
                OnPropertyChanged("IsRefreshingLocal");
            }
        }

        public ICommand RefreshLocalCommand
        {
            get
            {
                // A new Command is built on every read of this property, unlike the show commands
                // which are cached in fields.
                return new Command(async () =>
                {
                    if (await UpdateUserLastKnownLocationIfNeededAsync())
                    {
                        await LoadLocalProfilesAsync();
                        RefreshData();
                        AppProperties.ShouldReloadLocalProfiles = false;
                        // The refreshing flag is cleared in both branches so the list's refresh
                        // indicator stops whether or not a location was found.
                        IsRefreshingLocal = false;

                        if (ParseService.CurrentUser != null)
                            await Analytics.TrackEventAsync("RefreshLocal", new Dictionary<string, string>
                            {
                                { "age", ParseService.CurrentUser.Age.ToString() },
                                { "gender", ParseService.CurrentUser.Gender.ToString() },
                                { "city", string.Format("{0}, {1}", ParseService.CurrentUser.City ?? "", ParseService.CurrentUser.Country ?? "") },
                                { "device", Device.OS.ToString() }
                            });

                        // Scrolling the list back to the top is queued on the UI thread after the
                        // new data has been published.
                        Device.BeginInvokeOnMainThread(View.ScrollToTop);
                    }
                    else
                        IsRefreshingLocal = false;
                });
            }
        }

        bool isRefreshingWorld;
        public bool IsRefreshingWorld
        {
            get { return isRefreshingWorld; }
            set
            {
                isRefreshingWorld = value;
                OnPropertyChanged("IsRefreshingWorld");
            }
        }

        public ICommand RefreshWorldCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await LoadWorldProfilesAsync();
                    RefreshData();
                    AppProperties.ShouldReloadWorldProfiles = false;
                    // No location check here, so the world refresh always reloads and always
                    // clears the refreshing flag.
                    IsRefreshingWorld = false;

                    if (ParseService.CurrentUser != null)
                        await Analytics.TrackEventAsync("RefreshWorld", new Dictionary<string, string>
                        {
                            { "age", ParseService.CurrentUser.Age.ToString() },
                            { "gender", ParseService.CurrentUser.Gender.ToString() },
                            { "city", string.Format("{0}, {1}", ParseService.CurrentUser.City ?? "", ParseService.CurrentUser.Country ?? "") },
                            { "device", Device.OS.ToString() }
                        });


                    Device.BeginInvokeOnMainThread(View.ScrollToTop);
                });
            }
        }

        async void StartChallenge(IUser user)
        {
            // Guests only get a tip; the selection is not cleared on this path.
            if (!ParseService.IsLogged) // If we are not logged in, invite to sign in
            {
                View.ShowTipForGuest();
            }
            else // Do the Challenge dance
            {
                // The chosen user is passed to the challenge screen through the cache under
                // "SelectedUserForChallenge" rather than through the constructor.
                Cache.AddToCache("SelectedUserForChallenge", user);
                await NavigationService.PushAsync(new StartChallengeView(false));

                // Both selections are reset after navigation, whichever list the profile came
                // from.
                LocalProfileSelected = null;
                WorldProfileSelected = null;
            }
        }

        protected override async Task OnLoadData()
        {
            // First, try to get a location, should be a seamless operation, no need to "Loading" the user...
            // ... except after 30 seconds waiting to get a position. lol
            var wait = DateTime.UtcNow;
            // Polls once a second until the platform reports a location can be read, giving up
            // once more than 30 seconds have passed since the start, so at most about 31 checks
            // run before continuing without one.
            while (!AppServices.Platform.CanGetCurrentLocation())
                if (DateTime.UtcNow.Subtract(wait) > TimeSpan.FromSeconds(30))
                    break;
                else
                    await Task.Delay(TimeSpan.FromSeconds(1)); // waiting 1 second before retry

            // The result is ignored here: the world list loads even without a location, though the
            // user may still see the location alert.
            await UpdateUserLastKnownLocationIfNeededAsync();

            // Same reload rule as ShowWorldCommand, so opening the screen again reuses a loaded
            // world list unless a reload was requested.
            if (WorldProfiles == null || !WorldProfiles.Any() || AppProperties.ShouldReloadWorldProfiles)
            {
                await LoadWorldProfilesAsync();
                AppProperties.ShouldReloadWorldProfiles = false;
            }
        }

        public void RefreshData()
        {
            // Either entry can be null if its list was never loaded; null is then published to the
            // matching property as is.
            var localUsers  = Cache.GetFromCache<List<IUser>>("LocalUsers");
            var worldUsers  = Cache.GetFromCache<List<IUser>>("WorldUsers");

            if (ParseService.IsLogged)
            {
                // We don't want the current user to be in the matching list
                if (worldUsers != null)
                    worldUsers = worldUsers.Where(profile => profile.Id != ParseService.CurrentUser.Id).ToList();

                if (localUsers != null)
                    localUsers = localUsers.Where(profile => profile.Id != ParseService.CurrentUser.Id).ToList();
            }

            LocalProfiles = localUsers;
            WorldProfiles = worldUsers;
        }

        /// <summary>
        /// Loads the local profiles using the current LastKnownUserLocation
        /// matching filters.
        /// Also, this caches the dataset in memory.
        /// </summary>
        async Task LoadLocalProfilesAsync()
        {
            // The fetch runs through ServiceOperation with forceHud set, keyed by
            // "LoadLocalUsers", and the response result is stored under the key RefreshData reads.
            await ServiceOperation.ExecuteAsync("LoadLocalUsers", async () =>
            {
                // The response result will be cache inside
                var response = await ParseService.GetLocalProfilesAsync(AppProperties.UserLastKnownLocation);
                DataCacheService.Default.AddToCache("LocalUsers", response.Result);

            }, forceHud: true);

            // Publishes the filtered lists once ExecuteAsync's await completes.
            RefreshData();
        }

        /// <summary>
        /// Same flow as LoadLocalProfilesAsync but for worldwide users under "LoadWorldUsers" and
        /// "WorldUsers", still passing the last known location to the query.
        /// </summary>
        async Task LoadWorldProfilesAsync()
        {
            await ServiceOperation.ExecuteAsync("LoadWorldUsers", async () =>
            {
                // The response result will be cache inside
                var response = await ParseService.GetWorldProfilesAsync(AppProperties.UserLastKnownLocation);
                DataCacheService.Default.AddToCache("WorldUsers", response.Result);

            }, forceHud: true);

            RefreshData();
        }

        /// <summary>
        /// Returns true only when a non-zero location is available after an optional refresh;
        /// showWarningIfNeeded controls whether a false result also shows an alert.
        /// </summary>
        async Task<bool> UpdateUserLastKnownLocationIfNeededAsync(bool showWarningIfNeeded = true)
        {
            // Only once per hour
            if (AppProperties.UserLastKnownLocation == null ||
                (AppProperties.UserLastKnownLocation.Latitude == 0 &&
                 AppProperties.UserLastKnownLocation.Longitude == 0) ||
                DateTime.UtcNow.Subtract(AppProperties.UserLastKnownLocationTimestamp) > TimeSpan.FromHours(1))
            {
                await App.Current.UpdateUserLastKnownLocationAsync();
            }

            // Checked again after the refresh attempt, since the platform may still have returned
            // no location; (0, 0) counts as no location.
            if (AppProperties.UserLastKnownLocation == null ||
               (AppProperties.UserLastKnownLocation.Latitude == 0 &&
                AppProperties.UserLastKnownLocation.Longitude == 0))
            {
                if (showWarningIfNeeded)
                    await View.DisplayAlert("Dorridex", "Sniff, no access to your position!\nGo to your phone settings\n(Privacy then Location Services)\nand unlock the location service for Dorridex.", "OK");
                return false;
            }

            return true;
        }
    }
}
