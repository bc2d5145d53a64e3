/*
 * Exercises the Android activity lifecycle through Phone. It covers starts from a notification, a
 * start with no usable position, pushes delivered to the running app, and pause followed by
 * resume. Each test restarts MainActivity with StartAsync, or pauses and resumes the current one,
 * and checks the tab, the log, the stored properties or the server's rows.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Dorridex.Droid;
using Dorridex.Models;
using Dorridex.ViewModels;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorridex.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public async Task StartedFromANotificationItOpensItsTab()
        {
            // The notification type goes onto the activity's intent as an extra before onCreate
            // runs.
            await Phone.StartAsync(notificationType: (int)NotificationType.NewAnswer);
            await Phone.WaitFor(() => Phone.MainView.CurrentPage == Phone.MainView.ChallengePage);

            await Phone.StartAsync(notificationType: (int)NotificationType.NewMessage);
            await Phone.WaitFor(() => Phone.MainView.CurrentPage == Phone.MainView.ChatPage);
        }

        [Fact]
        public async Task WithoutAFixItAsksToRetryAndNoKeepsThePlaceholder()
        {
            // A fix of 0,0 counts as none.
            var mark = Phone.LogLength;
            // Two answers are queued: Yes retries the location, and No gives up on the second
            // alert.
            Phone.WillAnswer("Yes", "No");
            await Phone.StartAsync(gps: "0,0");
            // Only the location alerts and the answer lines are kept, so any other log lines
            // between them do not break the order.
            var asked = Phone.LogSince(mark).Where(l => l.Contains("could not locate you") || l.StartsWith("[answer]")).Take(4);
            Assert.Equal(new[] { "alert", "[answer] Yes", "alert", "[answer] No" }, asked.Select(l => l.StartsWith("[alert]") ? "alert" : l));
            // After No, the last known location keeps its placeholder: latitude 0 and no city.
            Assert.Equal(0, AppProperties.UserLastKnownLocation.Latitude);
            Assert.Null(AppProperties.UserLastKnownLocation.City);
        }

        [Fact]
        public async Task APushMarksItsListStaleAndAnAlertPushIsShown()
        {
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            Assert.Empty((await Phone.OnMain(() => AppServices.Parse.GetChallengeListSentToUserAsync())).Result);

            var received = await Phone.SendChallengeAsync(bob, me);
            // The list is fetched again after a push of this type, and it now includes the
            // challenge that was just made.
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"notificationtype\":\"0\"}"));
            var list = (await Phone.OnMain(() => AppServices.Parse.GetChallengeListSentToUserAsync())).Result;
            Assert.Equal(received, Assert.Single(list).Id);

            var mark = Phone.LogLength;
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"alert\":\"See you soon\"}"));
            // A push with an alert field is shown as an alert titled with the app's message
            // heading.
            await Phone.WaitForLog(mark, "[alert] Dorridex message | See you soon");
        }

        [Fact]
        public async Task SleepSavesTheUserAndResumeBootstrapsAgain()
        {
            var me = await Phone.StartSignedInAsync();
            // Language is changed only on the in-memory user; nothing saves it yet.
            await Phone.OnMain(() => ((User)AppServices.Parse.CurrentUser).Language = "de");

            await Phone.PauseAsync();
            Assert.False(MainActivity.IsInForeground);
            // The server row is polled until pausing has written the new language.
            await Phone.WaitForRow("_User", me, r => (string)r["language"] == "de");

            var mark = Phone.LogLength;
            await Phone.ResumeAsync();
            await Phone.WaitForLog(mark, "[loading] Loading");
            Assert.True(MainActivity.IsInForeground);
            Assert.IsType<MatchView>(Phone.Screen);

            // A second start of the app reads this device's installation from its storage again;
            // a log-in then sets this device's channel.
            typeof(Parse.ParseInstallation).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var other = await Phone.StartSignedInAsync("Other");
            // One installation row must carry a channel made of P followed by the new user's id.
            Assert.Single(await Phone.Rows("_Installation", new JObject { ["channels"] = new JObject { ["$all"] = new JArray("P" + other) } }));
        }
    }
}
