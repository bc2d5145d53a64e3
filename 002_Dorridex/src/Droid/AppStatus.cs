/*
 * Reports foreground state from the flag MainActivity sets on resume and pause.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(Dorridex.Droid.AppStatus))]

namespace Dorridex.Droid
{
	public class AppStatus : IAppStatus
	{
		public bool IsInForeground
		{
			get { return MainActivity.IsInForeground; }
		}
	}
}
