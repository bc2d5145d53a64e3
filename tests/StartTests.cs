/*
 * Checks a restart with a stored session. The user is created and signed in, and the app is
 * started again with the GPS at Lyon. The test then expects the match screen with four tabs, a
 * last known location in Lyon kept locally and in UserLocation, one installation on the user's
 * channel and four loaded challenges.
 */
using System.Linq;
using System.Threading.Tasks;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorridex.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartBootstrapsAndShowsTheFourTabs()
        {
            var email = Phone.NewEmail();
            await Phone.CreateUserAsync("Ann", "Paris", "Paris", "France", email);
            await Phone.StartAsync();
            var userId = await Phone.SignInAsync(email);

            // A restart keeps the session and bootstraps again for the signed-in user.
            await Phone.StartAsync(gps: Phone.Lyon);

            Assert.IsType<MatchView>(Phone.Screen);
            Assert.Equal(4, Phone.MainView.Children.Count);
            Assert.Equal("Lyon", AppProperties.UserLastKnownLocation.City);
            Assert.Equal("France", AppProperties.UserLastKnownLocation.Country);
            var locations = await Phone.Rows("UserLocation", new JObject { ["userId"] = userId });
            Assert.Contains(locations, l => (string)l["city"] == "Lyon");
            // Exactly one installation may list the channel made of "P" followed by the user id.
            Assert.Single(await Phone.Rows("_Installation", new JObject { ["channels"] = new JObject { ["$all"] = new JArray("P" + userId) } }));
            Assert.Equal(4, AppServices.Parse.Challenges.Count);
            Assert.Contains(AppServices.Parse.Challenges, c => c.FromLabel == "Show me your best smile");
        }
    }
}
