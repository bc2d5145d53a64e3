/*
 * Backs the signed-in profile page. User is read live from the parse service, and each appearance
 * reloads the user's pictures through OnLoadData. Setting the main picture and removing a picture
 * run inside named ServiceOperations, and a removal reloads the list afterwards. Log out ends the
 * session, flags the other lists for reloading, and makes the picture-selection page the
 * navigation root.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// The signed-in user's profile: picture, name, age, city and pictures, with log out and
    /// account deletion.
    /// </summary>
    public class ProfileViewModel : ViewModelBase
    {
        private List<IUserImage> _userImages;
        private ICommand _changePictureCommand;
        private ICommand _makeMainCommand;
        private ICommand _removeImageCommand;
        private ICommand _logOutCommand;
        private ICommand _deleteAccountCommand;

        public ProfileViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadProfile";
        }

        public IUser User
        {
            // Not cached, so raising "User" makes bindings reread the service's current user.
            get { return ParseService.CurrentUser; }
        }

        public List<IUserImage> UserImages
        {
            get { return _userImages; }
            set
            {
                _userImages = value;
                OnPropertyChanged("UserImages");
            }
        }

        public ICommand ChangePictureCommand
        {
            get
            {
                return _changePictureCommand ?? (_changePictureCommand = new Command(async () =>
                    await NavigationService.PushAsync(new ProfileImageMethodSelectionView(ViewFromType.FromExistingProfile))));
            }
        }

        public ICommand MakeMainCommand
        {
            get
            {
                return _makeMainCommand ?? (_makeMainCommand = new Command(async image =>
                {
                    // Starts as a failure, so if the operation never assigns result, the error
                    // popup is shown.
                    var result = ServiceResult.CreateFail("Error");
                    await ServiceOperation.ExecuteAsync("ChangeMainDetail", async () =>
                    {
                        result = await ParseService.SetDefaultImageAsync((IUserImage)image);
                    });

                    if (!result.IsSuccess)
                    {
                        await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorSettingDefaultImage, Strings.OK);
                        return;
                    }

                    // Raised only on success, so the shown main picture is refreshed from the
                    // current user.
                    OnPropertyChanged("User");
                }));
            }
        }

        public ICommand RemoveImageCommand
        {
            get
            {
                return _removeImageCommand ?? (_removeImageCommand = new Command(async image =>
                {
                    var userImage = (IUserImage)image;
                    await ServiceOperation.ExecuteAsync("RemoveImage", async () =>
                    {
                        // Removal marks the image inactive and saves it rather than deleting it,
                        // then reloads the list inside the same operation.
                        userImage.IsActive = false;
                        await ParseService.UpdateUserImageAsync(userImage);
                        await OnLoadData();
                    });
                }));
            }
        }

        public ICommand LogOutCommand
        {
            get
            {
                return _logOutCommand ?? (_logOutCommand = new Command(async () =>
                {
                    // Logout is awaited before the installation update, so the update runs after
                    // the session has ended.
                    await ParseService.LogoutAsync();
                    await ParseService.UpdateInstallationAsync();

                    // Flags the cached lists elsewhere in the app so that data loaded for this
                    // user is fetched again.
                    AppProperties.ShouldReloadLocalProfiles = true;
                    AppProperties.ShouldReloadWorldProfiles = true;
                    AppProperties.ShouldReloadUserChallenges = true;
                    AppProperties.ShouldReloadChatMessages = true;

                    // The signed-out page becomes the Profile tab's root again.
                    NavigationService.InsertPageBefore(new ProfileImageMethodSelectionView(), NavigationService.NavigationStack[0]);
                    // After the insert, popping to root without animation leaves the selection
                    // page as the only page in the stack.
                    await NavigationService.PopToRootAsync(false);
                }));
            }
        }

        public ICommand DeleteAccountCommand
        {
            get
            {
                // Passes the current user's e-mail to the platform service; this command does not
                // navigate afterwards.
                return _deleteAccountCommand ?? (_deleteAccountCommand = new Command(() =>
                    PlatformServices.DeleteAccount(ParseService.CurrentUser.Email)));
            }
        }

        /// <summary>
        /// User is raised before the fetch, so the header refreshes even when the fetch fails; on
        /// failure UserImages keeps its old list.
        /// </summary>
        protected override async Task OnLoadData()
        {
            OnPropertyChanged("User");
            var result = await ParseService.GetUserImagesAsync();
            if (result.IsSuccess)
            {
                UserImages = result.Result;
            }
        }
    }
}
