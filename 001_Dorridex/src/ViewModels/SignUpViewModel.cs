/*
 * Drives a sign-up screen. It takes a partly filled user from the cache and binds its email and a
 * separate password. The save command validates both, signs up with an image and the last known
 * location, then logs in. A failure at any step logs out and shows the error. Success flags cached
 * data for reload and navigates to the profile. The one cached user object carries data from
 * earlier steps through every call.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Dorridex.Models;
using Dorridex.Services;
using Dorridex.Validations;
using Dorridex.Views;
using Xamarin.Forms;
using Dorridex.Resources;
using System.Threading.Tasks;

namespace Dorridex.ViewModels
{
    public class SignUpViewModel : ViewModelBase
    {
        readonly IUser _user;

        ICommand _saveUserCommand;

        public SignUpViewModel()
        {
            // Email and the save path both dereference _user, so they rely on this lookup
            // returning an object.
            _user = Cache.GetFromCache<IUser>("TempUser");
        }

        public string Email
        {
            get { return _user.Email; }
            set { _user.Email = value; }
        }

        public string Password { get; set; }

        public ICommand SaveUserCommand
        {
            // Created on first access and reused, so bindings always get the same command.
            get { return _saveUserCommand ?? (_saveUserCommand = new Xamarin.Forms.Command(async () => await SaveUserAsync())); }
        }

        async Task SaveUserAsync()
        {
            var isValid = await ValidateEmailPasswordAsync();

            if (isValid)
            {
                HudService.ShowLoading(Strings.CreatingProfile);

                // Starts as a failure, so the check after the operation treats any path that never
                // stores a success as an error.
                ServiceResult result = ServiceResult.CreateFail("Error");
                await ServiceOperation.ExecuteAsync("SignUp", async () =>
                    {
                        _user.Password = Password;
                        _user.Language = AppProperties.GetUserPhoneLanguage;

                        var imgResult = PlatformServices.ImageToStream("CroppedImage").Result;

                        result = await ParseService.SignupAsync(_user, imgResult, AppProperties.UserLastKnownLocation);

                        if (result.IsSuccess)
                        {
                            // Overwrites the signup result, so a failed login after a successful
                            // signup also reaches the logout branch below.
                            result = await ParseService.LoginAsync(_user.Email, Password);

                            if (result.IsSuccess)
                            {
                                // Set only after both signup and login succeed, so other screens
                                // reload their data for the new user.
                                AppProperties.ShouldReloadLocalProfiles = true;
                                AppProperties.ShouldReloadWorldProfiles = true;
                                AppProperties.ShouldReloadUserChallenges = true;
                                AppProperties.ShouldReloadChatMessages = true;
                                AppProperties.ShowUserHasSeenJustSignedUpTip = true;

                                await App.Current.UpdateUserLastKnownLocationAsync();

                                await ParseService.UpdateInstallationAsync();
                            }
                        }
                    }, "Loading");

                HudService.DismissLoading();

                if (!result.IsSuccess)
                {
                    await ParseService.LogoutAsync();

                    await ParseService.UpdateInstallationAsync();

                    await PopupService.Default.ShowPopupAsync(Strings.ErrorTitle, result.Error, Strings.OK);
                }
                else
                {
                    // Makes ProfileView the new root, so PopToRootAsync lands on it.
                    NavigationService.InsertPageBefore(new ProfileView(), NavigationService.NavigationStack[0]);
                    await NavigationService.PopToRootAsync();
                    (PopupService.Page as MainView).SelectMatchPage();
                }
                    
            }
        }

        async Task<bool> ValidateEmailPasswordAsync()
        {
            var validator = new UserValidator(Password);

            var result = validator.Validate(_user);

            if (result.IsValid)
                return true;
            else
            {
                // Joins every message with a trailing newline, e.g. errors "A" and "B" give
                // "A\nB\n".
                await PopupService.Default.ShowPopupAsync(Strings.WarningTitle, result.Errors.Select(d => d.ErrorMessage).Aggregate("", (agg, error) => agg += error + Environment.NewLine), Strings.OK);
                return false;
            }
        }
    }
}
