/*
 * Checks the Match tab's two profile lists against users made on the server. The world list holds
 * others outside my city, and the local list holds others in it. The local list needs a located
 * position, and picking a profile sends a guest to sign up but opens the challenge page for a
 * signed-in user. The signed-in user is always created in Paris, so Cleo counts as local and Bob
 * or Dan as world.
 */
using System.Linq;
using System.Threading.Tasks;
using Dorridex.Resources;
using Dorridex.ViewModels;
using Dorridex.Views;
using Xunit;

namespace Dorridex.Tests
{
    public class MatchTests
    {
        [Fact]
        public async Task WorldProfilesAreOthersOutsideMyPlaceAndRefreshOnPull()
        {
            var local = await Phone.CreateUserAsync("Cleo", "Paris", "Paris", "France");
            var world = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();

            var match = Phone.Model<MatchViewModel>();
            // WorldProfiles stays null until its first load.
            await Phone.WaitFor(() => match.WorldProfiles != null && match.WorldProfiles.Any(u => u.Id == world));
            Assert.False(match.IsLocalShowing);
            Assert.DoesNotContain(match.WorldProfiles, u => u.Id == local || u.Id == me);
            await Phone.WaitFor(() => Phone.Screen.Width > 0);
            // Every list row is the screen width divided by 2.08194, cut to an int: a width of
            // 1000 gives 480.
            Assert.All(Phone.Descendants(Phone.Screen).OfType<Xamarin.Forms.ListView>(), l => Assert.Equal((int)(Phone.Screen.Width / 2.08194), l.RowHeight));

            var later = await Phone.CreateUserAsync("Dan", "Brussels", "Brussels", "Belgium");
            await Phone.Tap("RefreshWorldCommand");
            // The wait ends only once the new user is listed and the refresh flag has been
            // cleared.
            await Phone.WaitFor(() => match.WorldProfiles.Any(u => u.Id == later) && !match.IsRefreshingWorld);
        }

        [Fact]
        public async Task LocalProfilesAreOthersOfMyPlace()
        {
            var local = await Phone.CreateUserAsync("Cleo", "Paris", "Paris", "France");
            var world = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();

            await Phone.Tap("ShowLocalCommand");
            var match = Phone.Model<MatchViewModel>();
            // ShowLocalCommand switches the view, and IsLocalShowing turns true only once it does.
            await Phone.WaitFor(() => match.IsLocalShowing);
            Assert.Contains(match.LocalProfiles, u => u.Id == local);
            // Neither the London user nor the signed-in user appears among the local profiles.
            Assert.DoesNotContain(match.LocalProfiles, u => u.Id == world || u.Id == me);
        }

        [Fact]
        public async Task LocalProfilesNeedALocatedPosition()
        {
            // Far from every place the geocoder knows: the position is never located.
            await Phone.StartAsync(gps: "10,-30");
            var mark = Phone.LogLength;

            // The alert about the missing position is answered with OK.
            Phone.WillAnswer("OK");
            await Phone.Tap("ShowLocalCommand");
            await Phone.WaitForLog(mark, "no access to your position");
            // Without a located position, the local list never shows.
            Assert.False(Phone.Model<MatchViewModel>().IsLocalShowing);
        }

        [Fact]
        public async Task PickingAProfileAsksAGuestToSignUpAndOpensTheChallengeWhenSignedIn()
        {
            var other = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            await Phone.StartAsync();
            // The session is dropped after the start, so the Match tab is browsed as a guest.
            await AppServices.Parse.LogoutAsync();
            var match = Phone.Model<MatchViewModel>();
            await Phone.WaitFor(() => match.WorldProfiles.Any(u => u.Id == other));

            var mark = Phone.LogLength;
            await Phone.OnMain(() => ((Xamarin.Forms.ListView)Phone.Screen.FindByName("WorldListView")).SelectedItem = match.WorldProfiles.First(u => u.Id == other));
            // A guest gets the CreateYourProfile prompt and stays on the Match tab.
            await Phone.WaitForLog(mark, Strings.CreateYourProfile);
            Assert.IsType<MatchView>(Phone.Screen);

            await Phone.StartSignedInAsync();
            // Signing in restarts the app, so the Match page's model has to be read again.
            match = Phone.Model<MatchViewModel>();
            await Phone.WaitFor(() => match.WorldProfiles.Any(u => u.Id == other));
            await Phone.OnMain(() => ((Xamarin.Forms.ListView)Phone.Screen.FindByName("WorldListView")).SelectedItem = match.WorldProfiles.First(u => u.Id == other));
            var page = await Phone.WaitForScreen<StartChallengeView>();
            // SelectedUser is set later, after the challenge page opens.
            await Phone.WaitFor(() => page.ViewModel.SelectedUser != null);
            Assert.Equal(other, page.ViewModel.SelectedUser.Id);
        }
    }
}
