/*
 * Starts Xamarin.Forms, caches the screen size in density-independent units along with the
 * density, and sets the resource culture when the platform service succeeds. It then loads the app
 * with the notification type that launched it. It also tracks a static foreground flag on resume
 * and pause, and forwards activity results to the single callback set through
 * ConfigureActivityCallback.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Dorridex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dorridex.Droid
{
	/// <summary>
	/// The app's activity: starts Forms and the app, with the notification type that launched it
	/// (-1 when none), and hands the camera's and the gallery's results back.
	/// </summary>
	public class MainActivity : FormsApplicationActivity
	{
		public const string NotificationTypeExtra = "notificationtype";

		private Action<int, Result, Intent> _activityCallback;

		public static bool IsInForeground { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Forms.Init(this, bundle);

			var metrics = Resources.DisplayMetrics;
			// Pixels divided by density give the size in dp, truncated to an int; for example,
			// 1080 pixels at density 3 gives 360.
			DataCacheService.Default.AddToCache("ScreenWidth", (int)(metrics.WidthPixels / metrics.Density));
			DataCacheService.Default.AddToCache("ScreenHeight", (int)(metrics.HeightPixels / metrics.Density));
			DataCacheService.Default.AddToCache("ScreenDensity", (double)metrics.Density);

			var culture = new PlatformServices().GetCurrentCultureInfo();
			if (culture.IsSuccess)
				Dorridex.Resources.Strings.Culture = culture.Result;

			LoadApplication(new App(Intent.GetIntExtra(NotificationTypeExtra, -1)));
		}

		protected override void OnResume()
		{
			base.OnResume();
			IsInForeground = true;
		}

		protected override void OnPause()
		{
			IsInForeground = false;
			base.OnPause();
		}

		public void ConfigureActivityCallback(Action<int, Result, Intent> callback)
		{
			// Replaces any earlier callback, so only the latest one receives results.
			_activityCallback = callback;
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			_activityCallback?.Invoke(requestCode, resultCode, data);
		}
	}
}
