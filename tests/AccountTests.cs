/*
 * Drives the app's account pages end to end through the Phone helper and checks the results both
 * on screen and in the server's rows. FillProfileAsync walks a signed-out user from the Profile
 * tab through taking, cropping and confirming a picture and filling the profile, and stops on the
 * sign-up page. The sign-up tests start from there. The log-in and password-reset tests start from
 * the login page that OpenLoginAsync reaches. Each step records the log length first, then waits
 * only for log lines written after that mark.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dorridex.Resources;
using Dorridex.ViewModels;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace Dorridex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// From the signed-out Profile tab to the e-mail and password page: a picture from the
        /// camera, cropped, confirmed, and a profile.
        /// </summary>
        static async Task FillProfileAsync()
        {
            // The camera hands back Phone.Picture, the 1600 × 1200 JPEG made when Phone is first
            // used.
            System.Environment.SetEnvironmentVariable("DORRIDEX_CAMERA", Phone.Picture);
            await Phone.StartSignedOutAsync();
            // Dialogs take queued answers in turn: OK for the first dialog opened by the Profile
            // tab, then TakeNewPic for the next.
            Phone.WillAnswer(Strings.OK, Strings.TakeNewPic);
            await Phone.OnMain(() => Phone.MainView.SelectProfilePage());
            await Phone.WaitForScreen<ImageCroppingView>();
            // The cropping page must be laid out, with a width above zero, before its OK button is
            // clicked.
            await Phone.WaitFor(() => Phone.Screen.Width > 0);
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<ConfirmProfileImageView>();
            // Reshoot must pop the cropping and confirmation pages, so only the first page is left
            // on the Profile tab's stack.
            await Phone.Click(Strings.Reshoot);
            await Phone.WaitForScreen<ProfileImageMethodSelectionView>();
            Assert.Single(Phone.MainView.ProfilePage.Navigation.NavigationStack);
            Phone.WillAnswer(Strings.TakeNewPic);
            await Phone.Click(Strings.TakeOrChoosePic);
            await Phone.WaitForScreen<ImageCroppingView>();
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<ConfirmProfileImageView>();
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<EditProfileView>();
            // The picture loads again when the page is drawn again; the loader disposes each stream.
            for (var load = 0; load < 2; load++)
                using (var stream = await ((Xamarin.Forms.StreamImageSource)Phone.Model<EditProfileViewModel>().Image).Stream(System.Threading.CancellationToken.None))
                using (var copy = new MemoryStream())
                {
                    await stream.CopyToAsync(copy);
                    // Both loads decode to the same cropped width of 1245 from the 1600-wide
                    // source, so a second draw still gets a readable stream.
                    Assert.Equal(1245, SKBitmap.DecodeBounds(copy.ToArray()).Width);
                }
            var mark = Phone.LogLength;
            await Phone.Click(Strings.OK);
            // With the form blank, all three validation messages show up in the log together, in
            // this order and separated by newlines.
            await Phone.WaitForLog(mark, Strings.ValidationFirstName + "\n" + Strings.ValidationAge + "\n" + Strings.ValidationGender);
            await Phone.Type(Strings.FirstName, "Zoe");
            await Phone.Type(Strings.Age, "28");
            await Phone.Click(Strings.Woman);
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<SignUpView>();
            mark = Phone.LogLength;
            await Phone.Click(Strings.OK);
            // On the sign-up page, an empty e-mail and password give both messages at once.
            await Phone.WaitForLog(mark, Strings.ValidationEmail + "\n" + Strings.ValidationPassword);
        }

        [Fact]
        public async Task SignUpCreatesTheAccountWithItsPicture()
        {
            await FillProfileAsync();
            var mark = Phone.LogLength;
            // The Conditions label has no button, so its single tap recognizer's command is run
            // directly on the main thread.
            await Phone.OnMain(() => Phone.Descendants(Phone.Screen).OfType<Xamarin.Forms.Label>().Single(l => l.Text == Strings.Conditions)
                .GestureRecognizers.OfType<Xamarin.Forms.TapGestureRecognizer>().Single().Command.Execute(null));
            await Phone.WaitForLog(mark, "[browser] http://www.conditions-app.example");

            var email = Phone.NewEmail();
            await Phone.Type(Strings.Email, email);
            await Phone.Type(Strings.Password, "secret1");
            mark = Phone.LogLength;
            await Phone.Click(Strings.OK);

            // The wait here is 40 seconds instead of the default 20, because sign-up runs through
            // to the profile-created message.
            await Phone.WaitForLog(mark, Strings.ProfileCreated, 40);
            // After a successful sign-up the Match tab is current, and the Profile tab's stack is
            // down to ProfileView alone.
            Assert.Same(Phone.MainView.MatchPage, Phone.MainView.CurrentPage);
            var profileStack = Phone.MainView.ProfilePage.Navigation.NavigationStack;
            Assert.IsType<ProfileView>(Assert.Single(profileStack));

            var user = Assert.Single(await Phone.Rows("_User", new JObject { ["email"] = email }));
            Assert.Equal("Zoe", (string)user["firstName"]);
            Assert.Equal(2, (int)user["gender"]);
            // The city is expected to be Paris, the position StartSignedOutAsync uses by default;
            // gender 2 is what the Woman choice stores.
            Assert.Equal("Paris", (string)user["city"]);
            using (var http = new HttpClient())
            using (var picture = SKBitmap.Decode(await http.GetByteArrayAsync((string)user["image"]["url"])))
            {
                Assert.Equal(1245, picture.Width);
                Assert.Equal(597, picture.Height);
            }
            // Sign-up also leaves exactly one UserImage row pointing at the new user.
            Assert.Single(await Phone.Rows("UserImage", new JObject { ["user"] = Phone.Pointer("_User", (string)user["objectId"]) }));
        }

        [Fact]
        public async Task SignUpWithATakenEmailEndsSignedOut()
        {
            var email = Phone.NewEmail();
            // A server-side user already holds this e-mail, so the later sign-up clashes with it.
            await Phone.CreateUserAsync("Ann", "Paris", "Paris", "France", email);
            await FillProfileAsync();
            await Phone.Type(Strings.Email, email);
            await Phone.Type(Strings.Password, "secret1");
            var mark = Phone.LogLength;
            await Phone.Click(Strings.OK);

            await Phone.WaitForLog(mark, Strings.UserAlreadyExists);
            // The failed sign-up leaves no session and keeps the sign-up page on screen.
            Assert.False(AppServices.Parse.IsLogged);
            Assert.IsType<SignUpView>(Phone.Screen);
        }

        static async Task<LoginViewModel> OpenLoginAsync()
        {
            await Phone.StartSignedOutAsync();
            Phone.WillAnswer("");
            await Phone.OnMain(() => Phone.MainView.SelectProfilePage());
            await Phone.WaitForScreen<ProfileImageMethodSelectionView>();
            // Tap runs the named command of the screen's view model through reflection, with no
            // button lookup.
            await Phone.Tap("LoginCommand");
            await Phone.WaitForScreen<LoginView>();
            return Phone.Model<LoginViewModel>();
        }

        [Fact]
        public async Task LogInWarnsOnBlankFieldsRefusesAWrongPasswordAndOpensTheProfile()
        {
            var email = Phone.NewEmail();
            await Phone.CreateUserAsync("Ann", "Paris", "Paris", "France", email);
            await OpenLoginAsync();

            var mark = Phone.LogLength;
            await Phone.Tap("LoginCommand");
            // Pressing log-in with both fields empty is refused before any sign-in happens.
            await Phone.WaitForLog(mark, Strings.ErrorLoginUserOrPasswordEmpty);

            await Phone.Type(Strings.Email, email);
            await Phone.Type(Strings.Password, "wrong");
            mark = Phone.LogLength;
            await Phone.Tap("LoginCommand");
            await Phone.WaitForLog(mark, Strings.ErrorLogin);
            Assert.False(AppServices.Parse.IsLogged);

            // Only the password is retyped; the e-mail typed earlier stays in its entry.
            await Phone.Type(Strings.Password, "secret1");
            await Phone.Tap("LoginCommand");
            await Phone.WaitForScreen<ProfileView>();
            // A successful log-in replaces the login page, leaving ProfileView as the only page on
            // the stack.
            Assert.Single(Phone.MainView.ProfilePage.Navigation.NavigationStack);
            Assert.Equal(email, AppServices.Parse.CurrentUser.Email);
        }

        [Fact]
        public async Task ResetPasswordWarnsOnABlankEmailAndShowsTheServersAnswer()
        {
            var email = Phone.NewEmail();
            await Phone.CreateUserAsync("Ann", "Paris", "Paris", "France", email);
            await OpenLoginAsync();

            var mark = Phone.LogLength;
            await Phone.Tap("ResetPasswordCommand");
            // With the e-mail blank, the FillEmail prompt shows.
            await Phone.WaitForLog(mark, Strings.FillEmail);

            await Phone.Type(Strings.Email, "nobody-" + email);
            mark = Phone.LogLength;
            await Phone.Tap("ResetPasswordCommand");
            // For an unknown address, the server's error text is shown as it stands.
            await Phone.WaitForLog(mark, "No user found with email nobody-" + email);

            await Phone.Type(Strings.Email, email);
            mark = Phone.LogLength;
            await Phone.Tap("ResetPasswordCommand");
            await Phone.WaitForLog(mark, Strings.ResetPasswordInstruction);
            // The server writes a mail line for the address to its own log file, which is polled
            // until that line appears.
            await Phone.WaitFor(() => File.ReadAllText("../../../../.run/server.log").Contains("[mail] to " + email));
        }
    }
}
