/*
 * Groups smaller rule tests, one class per area. The areas are ServiceOperation's network check,
 * toasts and loading HUD; paging of received challenges and answers; UserValidator messages;
 * per-user and per-device AppProperties flags; crop box limits; push dispatch; and query
 * translation into server constraints. Most tests run against a started app through the Phone
 * helper and read its log, whose entries begin with a bracketed kind such as [toast] or [loading].
 * The network kind is set through DORRIDEX_NETWORK and cleared in finally blocks, so a failed
 * assertion does not leave later tests offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dorridex.Controls;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Validations;
using Dorridex.ViewModels;
using Parse;
using Xamarin.Forms;
using Xunit;

namespace Dorridex.Tests
{
    public class ServiceOperationTests
    {
        /// <summary>
        /// Starts the app only if no activity exists yet and lets pending work settle before taking
        /// the mark. It then runs the action through ServiceOperation.ExecuteAsync on the main
        /// thread with the given network kind, and returns only the log lines written after the
        /// mark.
        /// </summary>
        static async Task<string[]> RunAsync(string network, Func<Task> action, bool forceHud = false)
        {
            if (Phone.Activity == null)
                await Phone.StartAsync();
            await Phone.SettleAsync();
            var mark = Phone.LogLength;
            Environment.SetEnvironmentVariable("DORRIDEX_NETWORK", network);
            try
            {
                await Phone.OnMain(() => ServiceOperation.ExecuteAsync("Test", action, "Working", forceHud));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DORRIDEX_NETWORK", null);
            }
            return Phone.LogSince(mark);
        }

        [Fact]
        public async Task OfflineItOnlyShowsTheToast()
        {
            var called = false;
            // With no network the action is never invoked, and the offline toast is the only log
            // line.
            var log = await RunAsync("none", async () => called = true);
            Assert.False(called);
            Assert.Equal(new[] { "[toast] No network connection" }, log);

            Environment.SetEnvironmentVariable("DORRIDEX_NETWORK", "none");
            try
            {
                // Offline, the typed overload returns defaultReturnValue, 7, instead of the
                // action's 1. This call is not wrapped in OnMain.
                Assert.Equal(7, await ServiceOperation.ExecuteAsync("Test", async () => 1, defaultReturnValue: 7));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DORRIDEX_NETWORK", null);
            }
        }

        [Fact]
        public async Task AFailureShowsTheNetworkOrTheGenericToast()
        {
            // A WebException gives the network-error toast and any other exception gives the
            // generic one. Neither is rethrown, and the typed overload falls back to default(int),
            // 0.
            Assert.Equal(new[] { "[toast] Network connection error" }, await RunAsync("WiFi", () => throw new WebException("down")));
            Assert.Equal(new[] { "[toast] Oops ...\nSomething went wrong" }, await RunAsync("WiFi", () => throw new InvalidOperationException()));
            Assert.Equal(0, await ServiceOperation.ExecuteAsync<int>("Test", () => throw new InvalidOperationException()));
        }

        [Fact]
        public async Task TheHudShowsOnCellularOnlyOrWhenForced()
        {
            // Hud skips to the HUD's own "Working" line and keeps the next two loading lines, so
            // the pair checked is the HUD being shown and then dismissed.
            string[] Hud(string[] log) => log.SkipWhile(l => l != "[loading] Working").Where(l => l.StartsWith("[loading]")).Take(2).ToArray();
            Assert.Equal(new[] { "[loading] Working", "[loading] dismissed" }, Hud(await RunAsync("Cellular", async () => { })));
            // A connection listing WiFi alongside Cellular shows no HUD, while forceHud shows it
            // even on WiFi alone.
            Assert.Empty(Hud(await RunAsync("WiFi,Cellular", async () => { })));
            Assert.Equal(new[] { "[loading] Working", "[loading] dismissed" }, Hud(await RunAsync("WiFi", async () => { }, forceHud: true)));
        }
    }

    public class PagerTests
    {
        /// <summary>
        /// Builds count challenges labelled "label 0", "label 1" and so on, already read on both
        /// sides. When answered is set, each also gets an empty answer file so it counts as
        /// answered.
        /// </summary>
        static List<IUserChallenge> Challenges(int count, bool answered = false)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                var challenge = new Dorridex.Models.UserChallenge { Challenge = new Challenge { ToLabel = "label " + i }, IsChallengeReadByRecipient = true, IsAnswerReadBySender = true };
                if (answered)
                    challenge.AnswerImage = new ParseFile("answer.jpg", new System.IO.MemoryStream());
                return (IUserChallenge)challenge;
            }).ToList();
        }

        [Fact]
        public async Task ReceivedChallengesWrapBothWaysAndShowTheTipWhenThereAreNone()
        {
            await Phone.StartAsync();
            var list = Challenges(3);
            var model = new ChallengeReceivedViewModel();
            await Phone.OnMain(() => model.Initialize(list));
            // Initialize starts on the last item, index 2. Next from the last item wraps to index
            // 0, and Previous from the first wraps back to 2.
            Assert.Same(list[2], model.CurrentChallenge);
            await Phone.OnMain(() => model.NextChallengesCommand.Execute(null));
            Assert.Same(list[0], model.CurrentChallenge);
            await Phone.OnMain(() => model.PreviousChallengesCommand.Execute(null));
            Assert.Same(list[2], model.CurrentChallenge);
            Assert.Equal("label 2", model.ChallengeLabel);
            Assert.True(model.ShowAnswerChallenge);

            // An empty list must leave CurrentChallenge null, show the tip and hide the answer,
            // again and arrow controls.
            await Phone.OnMain(() => model.Initialize(new List<IUserChallenge>()));
            var mark = Phone.LogLength;
            await Phone.OnMain(() => model.NextChallengesCommand.Execute(null));
            // An empty main-thread call after the command lets anything the command posted run
            // before the log is read for crashes.
            await Phone.OnMain(() => { });
            Assert.DoesNotContain(Phone.LogSince(mark), l => l.StartsWith("[crash]"));
            Assert.Null(model.CurrentChallenge);
            Assert.True(model.ShowTip);
            Assert.False(model.ShowAnswerChallenge || model.ShowChallengeAgain || model.ShowNavigationArrows);
        }

        [Fact]
        public async Task AnswersKeepOnlyTheAnsweredAndWrapBothWays()
        {
            await Phone.StartAsync();
            var answered = Challenges(2, answered: true);
            // The view is built on the main thread from two unanswered and two answered
            // challenges, and only the answered two are paged.
            var view = await Phone.OnMain(() => Task.FromResult(new Views.AnswersReceivedView(Challenges(2).Concat(answered).ToList())));
            var model = view.ViewModel;
            var challengeAgain = Phone.Descendants(view).OfType<Button>().Single(b => b.Text == Strings.ChallengeAgain);
            // As with challenges, paging starts on the last answered item and wraps both ways.
            Assert.Same(answered[1], model.CurrentAnswer);
            Assert.True(challengeAgain.IsVisible);
            await Phone.OnMain(() => model.NextAnswerCommand.Execute(null));
            Assert.Same(answered[0], model.CurrentAnswer);
            await Phone.OnMain(() => model.PreviousAnswerCommand.Execute(null));
            Assert.Same(answered[1], model.CurrentAnswer);

            // Reinitialising with unanswered challenges only leaves nothing to show, so the tip
            // appears and the challenge-again button is hidden.
            await Phone.OnMain(() => model.Initialize(Challenges(2)));
            var mark = Phone.LogLength;
            await Phone.OnMain(() => model.NextAnswerCommand.Execute(null));
            await Phone.OnMain(() => { });
            Assert.DoesNotContain(Phone.LogSince(mark), l => l.StartsWith("[crash]"));
            Assert.Null(model.CurrentAnswer);
            Assert.True(model.ShowTip);
            Assert.False(challengeAgain.IsVisible);
        }
    }

    public class UserValidatorTests
    {
        [Fact]
        public void TheProfileStepNeedsANameAnAgeAndAGender()
        {
            var user = new User();
            var result = new UserValidator().Validate(user);
            // An empty user fails three rules, and the messages come in this order: first name,
            // age, gender.
            Assert.Equal(new[] { Strings.ValidationFirstName, Strings.ValidationAge, Strings.ValidationGender }, result.Errors.Select(e => e.ErrorMessage));

            user.FirstName = "Zoe";
            user.Age = 28;
            user.Gender = GenderType.Woman;
            Assert.True(new UserValidator().Validate(user).IsValid);
        }

        [Fact]
        public void TheSignUpStepAlsoNeedsAValidEmailAndAPassword()
        {
            var user = new User { FirstName = "Zoe", Age = 28, Gender = GenderType.Woman };
            ((IUser)user).Email = "not an e-mail";
            // With the password argument given, the errors come only from the email and password
            // rules, in that order, because the profile fields already pass.
            var result = new UserValidator("").Validate(user);
            Assert.Equal(new[] { Strings.ValidationEmail, Strings.ValidationPassword }, result.Errors.Select(e => e.ErrorMessage));

            ((IUser)user).Email = "zoe@test.example";
            // A well-formed address with the password "secret1" passes every rule.
            Assert.True(new UserValidator("secret1").Validate(user).IsValid);
        }
    }

    public class AppPropertiesTests
    {
        [Fact]
        public async Task TipFlagsAreKeptPerUserAndReloadFlagsForTheDevice()
        {
            var other = Phone.NewEmail();
            await Phone.CreateUserAsync("Ann", "Paris", "Paris", "France", other);
            await Phone.StartSignedInAsync();

            await Phone.OnMain(() =>
            {
                AppProperties.ShowUserHasSeenJustSignedUpTip = true;
                AppProperties.ShouldReloadChatMessages = true;
            });
            await Phone.SignInAsync(other);
            // The tip flag set for the first user reads false after signing in as another user, so
            // it is kept per user. The reload flag survives the switch, so it is kept for the
            // device.
            Assert.False(AppProperties.ShowUserHasSeenJustSignedUpTip);
            Assert.True(AppProperties.ShouldReloadChatMessages);

            await Phone.OnMain(() => AppServices.Parse.LogoutAsync());
            // Signed out, setting a per-user flag has no effect: it reads false, and no key
            // starting with its name is written to the application properties.
            await Phone.OnMain(() => AppProperties.ShouldShowUserFirstChallengeSentTip = true);
            Assert.False(AppProperties.ShouldShowUserFirstChallengeSentTip);
            Assert.DoesNotContain(Xamarin.Forms.Application.Current.Properties.Keys, k => k.StartsWith("ShouldShowUserFirstChallengeSentTip"));
        }
    }

    public class CropBoxTests
    {
        /// <summary>
        /// Lays a new control out at 360 × 200 and checks the starting box, 312.291 × 150 at the
        /// origin, which both crop tests start from.
        /// </summary>
        static async Task<ImageCropControl> LaidOutAsync()
        {
            await Phone.StartAsync();
            var crop = new ImageCropControl();
            await Phone.OnMain(() => crop.Layout(new Rectangle(0, 0, 360, 200)));
            Assert.Equal(new Rectangle(0, 0, 312.291, 150), crop.CroppingBox);
            return crop;
        }

        [Fact]
        public async Task AMovedBoxStaysInsideTheImage()
        {
            // The image is 360 × 200 units, 1080 × 600 at density 3.
            var crop = await LaidOutAsync();
            // Moving towards (1075, 595) clamps the box flush with the far edges: x = 1080 −
            // 312.291 and y = 600 − 150 = 450.
            crop.UpdateCropRectanglePosition(new Point(1075, 595));
            Assert.Equal(1080 - 312.291, crop.CroppingBox.X, 6);
            Assert.Equal(450, crop.CroppingBox.Y);
            // Near the origin, centring on (10, 10) would push the box past the top-left edges, so
            // it is clamped back to (0, 0).
            crop.UpdateCropRectanglePosition(new Point(10, 10));
            Assert.Equal(new Rectangle(0, 0, 312.291, 150), crop.CroppingBox);
        }

        [Fact]
        public async Task AResizedBoxKeepsItsLimitsAndIsShiftedInside()
        {
            var crop = await LaidOutAsync();
            // Factors of 0.5 and 20 leave the box at its starting size, as the height and width
            // checks show.
            crop.UpdateCropRectangleSize(0.5);
            Assert.Equal(150, crop.CroppingBox.Height);
            crop.UpdateCropRectangleSize(20);
            Assert.Equal(312.291, crop.CroppingBox.Width);

            // Growing at the corner: the box is pushed back inside.
            crop.UpdateCropRectangleSize(2);
            // 312.291 × 1.2 ≈ 374.749 and 150 × 1.2 = 180, the same one-fifth growth as a factor-2
            // pinch in the renderer test.
            Assert.Equal(new Rectangle(0, 0, 312.291 * 1.2, 180), crop.CroppingBox);
        }
    }

    public class PushTests
    {
        [Fact]
        public async Task ATypedPushReachesTheAppWithItsTypeAndOnlyAMessageWithItsSender()
        {
            await Phone.StartAsync();
            var received = new List<NotificationReceivedEventArgs>();
            var subscriber = new object();
            // The subscription is removed in finally so the handler and its list do not outlive
            // the test.
            MessagingCenter.Subscribe<App, NotificationReceivedEventArgs>(subscriber, "NotificationReceived", (s, e) => received.Add(e));
            try
            {
                var mark = Phone.LogLength;
                await Phone.OnMain(() =>
                {
                    // The string type "1" maps to NewAnswer and drops its sender. The number 3
                    // maps to NewMessage and keeps its sender u2. The non-numeric type and the
                    // plain alert raise nothing, and no push shows an alert.
                    ParsePush.DeliverPush("{\"notificationtype\":\"1\",\"from\":\"u1\"}");
                    ParsePush.DeliverPush("{\"notificationtype\":3,\"from\":\"u2\"}");
                    ParsePush.DeliverPush("{\"notificationtype\":\"three\"}");
                    ParsePush.DeliverPush("{\"alert\":\"\"}");
                });
                Assert.Equal(new[] { (NotificationType.NewAnswer, (string)null), (NotificationType.NewMessage, "u2") }, received.Select(e => (e.NotificationType, e.FromUser)));
                Assert.DoesNotContain(Phone.LogSince(mark), l => l.StartsWith("[alert]"));
            }
            finally
            {
                MessagingCenter.Unsubscribe<App, NotificationReceivedEventArgs>(subscriber, "NotificationReceived");
            }
        }
    }

    public class ParseQueryTests
    {
        [Fact]
        public async Task LambdasBecomeTheServersConstraints()
        {
            await Phone.StartAsync();
            // A random tag used as first name and country keeps these three users apart from any
            // others already in the backend.
            var tag = "Q" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var a = await Phone.CreateUserAsync(tag, "A", "North", tag);
            var b = await Phone.CreateUserAsync(tag, "B", "South", tag);
            var c = await Phone.CreateUserAsync(tag, "C", "North", "Elsewhere");
            var north = "North";
            // Every query below starts from mine, so only the three tagged users can match.
            var mine = new ParseQuery<User>().WhereEqualTo("firstName", tag);

            // Ids sorts the results so comparisons ignore the server's order. The ordering checks
            // below compare the raw order instead.
            async Task<string[]> Ids(ParseQuery<User> query) => (await query.FindAsync()).Select(u => u.Id).OrderBy(i => i).ToArray();
            string[] Expect(params string[] ids) => ids.OrderBy(i => i).ToArray();

            // a alone has the tag country and North. b and c each miss one of the two, so the
            // negated form returns them. All three have a city and none has a language.
            Assert.Equal(Expect(a), await Ids(mine.Where(u => u.Country == tag && u.Locality == north)));
            Assert.Equal(Expect(b, c), await Ids(mine.Where(u => u.Country != tag || u.Locality != north)));
            Assert.Equal(Expect(a, b, c), await Ids(mine.Where(u => u.City != null)));
            Assert.Empty(await Ids(mine.Where(u => u.Language != null)));
            // The Or returns the users with city A or C, and WhereNotEqualTo on B counts those
            // same two.
            Assert.Equal(Expect(a, c), await Ids(ParseQuery<User>.Or(new[] { mine.WhereEqualTo("city", "A"), mine.WhereEqualTo("city", "C") })));
            Assert.Equal(2, await mine.WhereNotEqualTo("city", "B").CountAsync());
            // City descending gives C, B, A. Locality ascending puts the two North users before
            // South, and among them C comes before A because city then sorts descending.
            Assert.Equal(new[] { c, b, a }, (await mine.OrderByDescending(u => u.City).FindAsync()).Select(u => u.Id));
            Assert.Equal(new[] { c, a, b }, (await mine.OrderBy("locality").ThenByDescending("city").FindAsync()).Select(u => u.Id));
            // Sorted by city as A, B, C, skipping one and taking one leaves b.
            Assert.Equal(b, (await mine.OrderBy(u => u.City).Skip(1).Limit(1).FindAsync()).Single().Id);
        }
    }
}
