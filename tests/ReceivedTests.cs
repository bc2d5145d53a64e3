/*
 * Covers the received-challenge flows on the notification tab. These are reading a challenge from
 * another user and answering it with a new camera picture or an existing one, and reading an
 * answer to a challenge the user sent. Each test creates a sender, signs the test user in, seeds a
 * UserChallenge through SendChallengeAsync and then opens the tab with OpenChallengeTabAsync. Read
 * flags and answer images are checked on backend rows, and screen state is checked on the view
 * models. Both answer paths and the answer-read path end on the challenge-back screen with the
 * sender preselected.
 */
using System.Linq;
using System.Threading.Tasks;
using Dorridex.Resources;
using Dorridex.ViewModels;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorridex.Tests
{
    public class ReceivedTests
    {
        /// <summary>
        /// Selects the notification tab on the main thread, waits for its view and returns that
        /// view's model so callers can watch its unread counters.
        /// </summary>
        static async Task<NotificationViewModel> OpenChallengeTabAsync()
        {
            await Phone.OnMain(() => Phone.MainView.SelectNotificationPage());
            await Phone.WaitForScreen<NotificationView>();
            return Phone.Model<NotificationViewModel>();
        }

        [Fact]
        public async Task AReceivedChallengeIsReadAnsweredWithANewPictureAndChallengedBack()
        {
            // Points DORRIDEX_CAMERA at the test picture before start, and the later
            // take-new-picture choice relies on it.
            System.Environment.SetEnvironmentVariable("DORRIDEX_CAMERA", Phone.Picture);
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            var received = await Phone.SendChallengeAsync(bob, me);

            var tab = await OpenChallengeTabAsync();
            // Exactly one unread challenge must show, because this is the only challenge seeded
            // for the user.
            await Phone.WaitFor(() => tab.UnreadChallenges == 1);
            await Phone.Tap("ChallengesReceivedCommand");
            var page = await Phone.WaitForScreen<ChallengeReceivedView>();
            // CurrentChallenge is null until the page has loaded, so the wait checks for null
            // before comparing ids.
            await Phone.WaitFor(() => page.ViewModel.CurrentChallenge?.Id == received);
            Assert.Equal("Show your best smile", page.ViewModel.ChallengeLabel);
            Assert.Equal(bob, page.ViewModel.SendingUser.Id);
            Assert.True(page.ViewModel.ShowAnswerChallenge);
            // Opening the challenge sets isReadByRecipient on the backend. The row is polled
            // rather than read once, so a write that lands after the page appears still passes.
            await Phone.WaitForRow("UserChallenge", received, r => (bool)r["isReadByRecipient"]);

            Phone.WillAnswer(Strings.TakeNewPic);
            var mark = Phone.LogLength;
            await Phone.Tap("CameraCommand");
            // The logged action sheet title carries the challenge text in lower case, and it must
            // appear after the mark.
            await Phone.WaitForLog(mark, "[actionsheet] Choose a picture to show your best smile | ");
            await Phone.WaitForScreen<ImageCroppingView>();
            await Phone.WaitFor(() => Phone.Screen.Width > 0);
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<ChallengeAnswerConfirmationView>();
            await Phone.Click(Strings.OK);

            // Confirming the answer leads straight to the challenge-back screen, with the sender
            // preselected once it has loaded.
            var back = await Phone.WaitForScreen<StartChallengeView>();
            await Phone.WaitFor(() => back.ViewModel.SelectedUser != null);
            Assert.Equal(bob, back.ViewModel.SelectedUser.Id);
            Assert.StartsWith(Strings.ChallengeBackTitle1, back.ViewModel.TitleLabel1);
            // The backend row for the received challenge now carries an answer image.
            var row = Assert.Single(await Phone.Rows("UserChallenge", new JObject { ["objectId"] = received }));
            Assert.NotNull(row["answerImage"]);

            await Phone.Tap("GoBackCommand");
            await Phone.WaitForScreen<ChallengeReceivedView>();
            // Back on the received page, the answer option is replaced by the challenge-again
            // option.
            await Phone.WaitFor(() => page.ViewModel.ShowChallengeAgain && !page.ViewModel.ShowAnswerChallenge);
        }

        [Fact]
        public async Task AReceivedChallengeIsAnsweredWithOneOfMyPictures()
        {
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            var received = await Phone.SendChallengeAsync(bob, me);
            var picture = await Phone.UploadPictureAsync();
            // One stored active picture makes the existing-picture list hold exactly one item.
            await Phone.InsertAsync("UserImage", new JObject { ["user"] = Phone.Pointer("_User", me), ["image"] = picture, ["isActive"] = true });

            await OpenChallengeTabAsync();
            await Phone.Tap("ChallengesReceivedCommand");
            var page = await Phone.WaitForScreen<ChallengeReceivedView>();
            await Phone.WaitFor(() => page.ViewModel.CurrentChallenge?.Id == received);
            await Phone.Tap("ExistingImageCommand");
            var pictures = await Phone.WaitForScreen<SelectExistingPictureView>();
            await Phone.WaitFor(() => pictures.ViewModel.UserImages?.Count == 1);
            // Assigning SelectedImage on the main thread is enough to send the answer and move on
            // to the challenge-back screen.
            await Phone.OnMain(() => pictures.ViewModel.SelectedImage = pictures.ViewModel.UserImages[0]);

            await Phone.WaitForScreen<StartChallengeView>();
            var row = Assert.Single(await Phone.Rows("UserChallenge", new JObject { ["objectId"] = received }));
            // The answer reuses the stored file, so its URL equals the uploaded picture's URL.
            Assert.Equal((string)picture["url"], (string)row["answerImage"]["url"]);
            await Phone.Tap("GoBackCommand");
            await Phone.WaitForScreen<ChallengeReceivedView>();
        }

        [Fact]
        public async Task AnAnswerReceivedIsShownReadAndChallengedAgain()
        {
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            // answered: true seeds a challenge that already has an answer, so the tab counts it as
            // an unread answer.
            var answered = await Phone.SendChallengeAsync(me, bob, answered: true);

            var tab = await OpenChallengeTabAsync();
            await Phone.WaitFor(() => tab.UnreadAnswers == 1);
            await Phone.Tap("AnswersReceivedCommand");
            var page = await Phone.WaitForScreen<AnswersReceivedView>();
            await Phone.WaitFor(() => page.ViewModel.CurrentAnswer?.Id == answered);
            Assert.NotNull(page.ViewModel.CurrentAnswer.Answer);
            Assert.Equal(bob, page.ViewModel.SendingUser.Id);
            // Viewing the answer sets isAnswerReadBySender on the backend row.
            await Phone.WaitForRow("UserChallenge", answered, r => (bool)r["isAnswerReadBySender"]);

            await Phone.Tap("ChallengeAgainCommand");
            var again = await Phone.WaitForScreen<StartChallengeView>();
            await Phone.WaitFor(() => again.ViewModel.SelectedUser != null);
            Assert.Equal(bob, again.ViewModel.SelectedUser.Id);
            // In the challenge-back list, the challenge that was just answered is flagged
            // IsAlreadyAsked.
            Assert.True(again.ViewModel.Challenges.Single(c => c.Id == page.ViewModel.CurrentAnswer.Challenge.Id).IsAlreadyAsked);
        }
    }
}
