/*
 * Android IHudService registered with the DependencyService; it keeps at most one progress dialog
 * in a field and shows short toasts.
 */
using Android.App;
using Android.Widget;
using Xamarin.Forms;

[assembly: Dependency(typeof(Dorridex.Droid.HudService))]

namespace Dorridex.Droid
{
	/// <summary>
	/// The loading message as a progress dialog, and toasts.
	/// </summary>
	public class HudService : IHudService
	{
		private ProgressDialog _loading;

		public void ShowLoading(string message = "Loading")
		{
			// Any dialog still showing is dismissed first, so repeated calls never stack dialogs.
			_loading?.Dismiss();
			_loading = ProgressDialog.Show(Forms.Context, null, message);
		}

		public void DismissLoading()
		{
			_loading?.Dismiss();
			_loading = null;
		}

		public void ShowToast(string message)
		{
			Toast.MakeText(Forms.Context, message, ToastLength.Short).Show();
		}
	}
}
