/*
 * Sets up the application, shows a splash page, and on start and resume runs a bootstrap that may
 * refresh the user's location and then updates the installation, tracks the open and refreshes the
 * challenge list. After the first start it swaps in the main view and, if launched from a
 * notification, selects the chat page or the notification page. The user's last known location
 * lives in AppProperties and is shared by every location step. A (0,0) point is stored when no
 * location is known, and this placeholder makes the next real fix look far enough away to be
 * geocoded and saved.
 */
using System;
using System.Threading.Tasks;
using Dorridex.Models;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Dorridex
{
    public partial class App : Application
    {
        /// <summary>
        /// Nullable only so the lifted comparison in OnStart can be used; the default -1 means the
        /// app was not opened from a notification.
        /// </summary>
        private readonly int? notificationType;

        public App(int notificationType = -1)
        {
            this.notificationType = notificationType;

            InitializeComponent();

            // Set before any service call, so static code reaching App.Current already finds this
            // instance.
            Current = this;

            AppServices.Parse.InitializeParseClient();

            // The splash page stays up until OnStart has finished bootstrapping.
            MainPage = new SplashScreenView();
		}

        public static App Current { get; private set; }

        protected override async void OnStart()
        {
            // Handle when your app starts
            await BootstrapAsync();

            MainPage = new MainView();
            AppServices.Parse.ForceRefreshList();

            MessagingCenter.Send(Current, "AppResumed");

            if (notificationType >= 0)
            {
                // MainPage was set to a MainView just above, so this cast holds.
                var mainView = (MainView) MainPage;
                // A value that matches none of these four cases leaves the main view's default
                // selection unchanged.
                switch ((NotificationType) Enum.ToObject(typeof (NotificationType), notificationType))
                {
                    case NotificationType.NewChallenge:
                    case NotificationType.NewAnswer:
                        mainView.SelectNotificationPage();
                        break;
                    case NotificationType.NewMessage:
                    case NotificationType.NewChatUser:
                        mainView.SelectChatPage();
                        break;
                }
            }
        }

        protected override async void OnSleep()
        {
            // Handle when your app sleeps
            AppServices.Platform.StopListeningForLocation();
            // Location listening is stopped before the user is saved.
            await AppServices.Parse.SaveUserAsync();
        }

        protected override async void OnResume()
        {
            // Handle when your app resumes
            await BootstrapAsync();

            AppServices.Parse.ForceRefreshList();
            MessagingCenter.Send(Current, "AppResumed");
        }

        private async Task BootstrapAsync()
        {
            InitializeUserLocationOnFirstBoot();
            await ServiceOperation.ExecuteAsync("AppStart", InitializeAppAsync, "Loading", true);
        }

        public async Task UpdateUserLastKnownLocationAsync()
        {
            if (AppServices.Platform.CanGetCurrentLocation())
            {
                var geoPointResult = ServiceResult<GeoPoint>.CreateFail("Error locating you.");

                try
                {
                    AppServices.Platform.StartListeningForLocation();
                    geoPointResult =
                        await AppServices.Platform.GetCurrentLocationAsync();
                }
                finally
                {
                    AppServices.Platform.StopListeningForLocation();
                }

                // A reading with a latitude or longitude of exactly 0 is treated as a failure, the
                // same as an error result.
                if (geoPointResult.IsSuccess && geoPointResult.Result.Latitude != 0 && geoPointResult.Result.Longitude != 0)
                {
                    var geoPoint = geoPointResult.Result;
                    // Geocodes only on a move of more than 0.1 degrees on either axis. With stored
                    // (45.50, 9.10) and a new fix of (45.58, 9.15), neither difference exceeds
                    // 0.1, so the else branch runs. The (0,0) placeholder makes most real fixes
                    // count as a move.
                    if (AppProperties.UserLastKnownLocation == null || Math.Abs(AppProperties.UserLastKnownLocation.Latitude - geoPoint.Latitude) > 0.1
                        || Math.Abs(AppProperties.UserLastKnownLocation.Longitude - geoPoint.Longitude) > 0.1)
                    {
                        var geoLocation =
                            await AppServices.Platform.ReverseGeocodeLocationAsync(geoPoint);

                        if (geoLocation.IsSuccess)
                        {
                            AppProperties.UserLastKnownLocation = geoLocation.Result;
                            AppProperties.UserLastKnownLocationTimestamp = DateTime.UtcNow;
                            // The location is kept locally even when no user is logged in, but
                            // only a logged-in user's position is saved and given an id.
                            if (AppServices.Parse.IsLogged)
                            {
                                var positionSaveResult =
                                    await AppServices.Parse.SaveUserPositionAsync(AppProperties.UserLastKnownLocation);
                                if (positionSaveResult.IsSuccess)
                                {
                                    AppProperties.UserLastKnownLocationId = positionSaveResult.Result;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No move was detected, so an existing saved position is incremented
                        // instead of creating a new one; without a saved id only nothing happens.
                        if (AppProperties.UserLastKnownLocation != null &&
                            !string.IsNullOrEmpty(AppProperties.UserLastKnownLocationId))
                        {
                            await AppServices.Parse.IncrementUserPositionAsync(AppProperties.UserLastKnownLocationId);
                            AppProperties.UserLastKnownLocationTimestamp = DateTime.UtcNow;
                        }
                    }
                }
                else
                {
                    var retry = await MainPage.DisplayAlert("Dorridex", "Dorridex could not locate you.\nWant to retry ?", "Yes", "No");
                    if (retry)
                    {
                        // Answering Yes calls this method again, so the prompt repeats until a fix
                        // arrives or the user declines.
                        await UpdateUserLastKnownLocationAsync();
                    }
                    else
                    {
                        SetDummyUserLocation();
                    }

                }
            }
            else
            {
                SetDummyUserLocation();
            }
        }

        private static void InitializeUserLocationOnFirstBoot()
        {
            try
            {
                AppServices.Platform.StartListeningForLocation();
                if (AppProperties.UserLastKnownLocation == null)
                {
                    // Only fills the placeholder when nothing is stored, so a known location is
                    // never overwritten here.
                    SetDummyUserLocation();
                }
            }
            finally
            {
                AppServices.Platform.StopListeningForLocation();
            }
        }

        private static void SetDummyUserLocation()
        {
            AppProperties.UserLastKnownLocation = new GeoPoint{Latitude = 0,Longitude = 0};
        }

        private async Task InitializeAppAsync()
        {
            // Only Android refreshes the location during bootstrap; other platforms keep whatever
            // location is already stored.
            if (Device.OS == TargetPlatform.Android)
            {
                await UpdateUserLastKnownLocationAsync();
            }
            await AppServices.Parse.UpdateInstallationAsync();
            await AppServices.Parse.TrackAppOpenedAsync();
            await AppServices.Parse.RefreshChallengeListAsync();
        }
    }
}
