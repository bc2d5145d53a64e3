/*
 * Handles the login screen: it checks the entered email and password, signs in through
 * ParseService and then moves to the profile screen. It can also request a password reset or go
 * back. Both sign-in and reset follow the same steps: show a loading overlay, run the call inside
 * ServiceOperation.ExecuteAsync, hide the overlay and then show a popup or navigate based on the
 * captured ServiceResult.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Each command field starts null and is filled on the first read of its property, so every
        /// binding gets the same Command instance.
        /// </summary>
        private ICommand _loginCommand;
        private ICommand _resetPasswordCommand;
        private ICommand _goBackCommand;

        public string Email { get; set; }

        public string Password { get; set; }

        public ICommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new Command(async () => await LoginAsync()));
            }
        }

        public ICommand ResetPasswordCommand
        {
            get
            {
                return _resetPasswordCommand ?? (_resetPasswordCommand = new Command(async () => await ResetPasswordAsync()));
            }
        }


        public ICommand GoBackCommand
        {
            get
            {
                return _goBackCommand ?? (_goBackCommand = new Command(async () => await NavigationService.PopAsync()));
            }
        }

        private async Task LoginAsync()
        {
            // Whitespace-only input counts as empty, so no network call is made and a warning
            // popup is shown instead.
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
            {
                await PopupService.ShowPopupAsync(Strings.WarningTitle, Strings.ErrorLoginUserOrPasswordEmpty, Strings.OK);
                return;
            }

            HudService.ShowLoading(Strings.Login);
            // The result starts as a failure, so if the callback never assigns it, the code below
            // takes the failure branch.
            ServiceResult result = ServiceResult.CreateFail("Error");
            await ServiceOperation.ExecuteAsync("LogIn", async () =>
            {
                result = await ParseService.LoginAsync(Email,
                                                 Password);
                if (result.IsSuccess)
                {
                    // These flags are set only after a successful login, marking profiles,
                    // challenges and chat messages to be loaded again for the signed-in user.
                    AppProperties.ShouldReloadLocalProfiles = true;
                    AppProperties.ShouldReloadWorldProfiles = true;
                    AppProperties.ShouldReloadUserChallenges = true;
                    AppProperties.ShouldReloadChatMessages = true;

                    await App.Current.UpdateUserLastKnownLocationAsync();

                    await ParseService.UpdateInstallationAsync();
                    await Analytics.TrackEventAsync("LogIn", new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "age", ParseService.CurrentUser.Age.ToString()},
                        { "gender", ParseService.CurrentUser.Gender.ToString()},
                        { "city", $"{ParseService.CurrentUser.City ?? ""}, {ParseService.CurrentUser.Country ?? ""}"},
                        { "device", Device.OS.ToString()}
                    });
                }
            }, "Loading");
            // The overlay is dismissed before any popup or navigation, whether or not the
            // operation succeeded.
            HudService.DismissLoading();

            if (!result.IsSuccess)
            {
                // A failed attempt still logs out and updates the installation, so no half-open
                // session is left behind.
                await ParseService.LogoutAsync();
                await ParseService.UpdateInstallationAsync();
                await PopupService.ShowPopupAsync(Strings.WarningTitle, Strings.ErrorLogin, Strings.OK);
            }
            else
            {
                // Pops to the root page without animation, then pushes the profile page. When that
                // leaves exactly two pages (root, profile), the root is removed, so the profile
                // becomes the only page and going back cannot return to it.
                await NavigationService.PopToRootAsync(false);
                await NavigationService.PushAsync(new ProfileView());
                if (NavigationService.NavigationStack.Count == 2)
                    NavigationService.RemovePage(NavigationService.NavigationStack[0]);
            }
        }

        private async Task ResetPasswordAsync()
        {
            // A reset needs only the email. The password field is ignored here.
            if (string.IsNullOrWhiteSpace(Email))
            {
                await PopupService.ShowPopupAsync(Strings.WarningTitle, Strings.FillEmail, Strings.OK);
                return;
            }

            HudService.ShowLoading(Strings.ResettingPassword);
            ServiceResult result = ServiceResult.CreateFail("Error");
            await ServiceOperation.ExecuteAsync("ResetPassword", async () =>
            {
                result = await ParseService.ResetPasswordAsync(Email);

                if (result.IsSuccess)
                {
                    await Analytics.TrackEventAsync("ResetPassword", new System.Collections.Generic.Dictionary<string, string>
                                {
                                    { "device", Device.OS.ToString()}
                                });
                }
            }, "Loading");
            HudService.DismissLoading();
            if (result.IsSuccess)
            {
                // On success the popup uses Strings.OK as its title and shows the reset
                // instructions.
                await PopupService.ShowPopupAsync(Strings.OK, Strings.ResetPasswordInstruction, Strings.OK);
            }
            else
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, result.Error, Strings.OK);
            }
        }
    }
}
