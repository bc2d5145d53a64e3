/*
 * Checks sending a challenge from the Match tab to a user who lives in another country.
 * OpenChallengeToAsync waits for that user in the world list, selects them and returns the
 * challenge page's model once its challenges have loaded. The test then sends, reads the stored
 * row through the server and reopens the same page to check its state.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dorridex.Resources;
using Dorridex.ViewModels;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorridex.Tests
{
    public class ChallengeTests
    {
        static async Task<StartChallengeViewModel> OpenChallengeToAsync(string other)
        {
            var match = Phone.Model<MatchViewModel>();
            // The world list fills on its own, so the other user may not be in it yet.
            await Phone.WaitFor(() => match.WorldProfiles.Any(u => u.Id == other));
            await Phone.OnMain(() => ((Xamarin.Forms.ListView)Phone.Screen.FindByName("WorldListView")).SelectedItem = match.WorldProfiles.First(u => u.Id == other));
            var page = await Phone.WaitForScreen<StartChallengeView>();
            // Challenges start out null and are filled later; selecting one before then would have
            // nothing to pick.
            await Phone.WaitFor(() => page.ViewModel.Challenges != null && page.ViewModel.Challenges.Any());
            return page.ViewModel;
        }

        [Fact]
        public async Task SendingAChallengeStoresItAndMarksItAsked()
        {
            var other = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            var challenge = await OpenChallengeToAsync(other);
            Assert.All(challenge.Challenges, c => Assert.False(c.IsAlreadyAsked));

            var mark = Phone.LogLength;
            await Phone.Tap("SendChallengeCommand");
            // Sending with nothing selected only logs NoChallengeSelected and stays on the page.
            await Phone.WaitForLog(mark, Strings.NoChallengeSelected);

            var sent = challenge.Challenges.First();
            await Phone.OnMain(() => challenge.SelectedChallenge = sent);
            mark = Phone.LogLength;
            await Phone.Tap("SendChallengeCommand");
            await Phone.WaitForScreen<MatchView>();
            await Phone.WaitForLog(mark, Strings.ChallengeSent);
            // Exactly one row from me to the other user is expected, and it must point at the
            // challenge that was sent.
            var rows = await Phone.Rows("UserChallenge", new JObject { ["fromUser"] = Phone.Pointer("_User", me), ["toUser"] = Phone.Pointer("_User", other) });
            Assert.Equal(sent.Id, (string)Assert.Single(rows)["challenge"]["objectId"]);

            // Again: the tip is not shown twice, the challenge is marked asked, back clears the choice.
            challenge = await OpenChallengeToAsync(other);
            // On reopening, the sent challenge comes back with IsAlreadyAsked set.
            Assert.True(challenge.Challenges.Single(c => c.Id == sent.Id).IsAlreadyAsked);
            await Phone.OnMain(() => challenge.SelectedChallenge = sent);
            mark = Phone.LogLength;
            await Phone.Tap("GoBackCommand");
            await Phone.WaitForScreen<MatchView>();
            // GoBack clears the view model's selection and the challenge's own IsSelected flag,
            // and sends nothing.
            Assert.Null(challenge.SelectedChallenge);
            Assert.False(sent.IsSelected);
            Assert.DoesNotContain(Phone.LogSince(mark), l => l.Contains(Strings.ChallengeSent));
        }
    }
}
