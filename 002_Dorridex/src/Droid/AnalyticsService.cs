/*
 * Registered with the Xamarin.Forms DependencyService as IAnalytics on Android, it forwards each
 * event name and its dimensions unchanged to ParseAnalytics.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using Xamarin.Forms;

[assembly: Dependency(typeof(Dorridex.Droid.AnalyticsService))]

namespace Dorridex.Droid
{
	/// <summary>
	/// Events go to Parse's analytics.
	/// </summary>
	public class AnalyticsService : IAnalytics
	{
		public Task TrackEventAsync(string name, IDictionary<string, string> dimensions)
		{
			return ParseAnalytics.TrackEventAsync(name, dimensions);
		}
	}
}
