/*
 * Drives the signed-in profile screen end to end through the Phone helper. It replaces the main
 * picture through the gallery, crop and confirmation screens, then promotes a second picture that
 * was inserted directly into the backend. It then removes the first picture, asks for the account
 * to be deleted and logs out. Each step waits on the view model or on backend rows instead of a
 * fixed delay. All steps share one user and one profile view, so their order matters: the removal
 * needs both pictures from the earlier steps.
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
    public class ProfileTests
    {
        [Fact]
        public async Task MyProfileChangesItsPicturesLogsOutAndAsksToDeleteTheAccount()
        {
            // Points DORRIDEX_GALLERY at the test picture before the app starts, and the later
            // gallery choice relies on it.
            System.Environment.SetEnvironmentVariable("DORRIDEX_GALLERY", Phone.Picture);
            var me = await Phone.StartSignedInAsync("Ann");
            await Phone.OnMain(() => Phone.MainView.SelectProfilePage());
            var profile = await Phone.WaitForScreen<ProfileView>();
            Assert.Equal("Ann", profile.ViewModel.User.FirstName);

            // A new main picture from the gallery.
            Phone.WillAnswer("", Strings.ChooseExistingPic);
            await Phone.Tap("ChangePictureCommand");
            await Phone.WaitForScreen<ProfileImageMethodSelectionView>();
            await Phone.Tap("ImageSelectionCommand");
            await Phone.WaitForScreen<ImageCroppingView>();
            // Waits for a laid-out screen with nonzero width before pressing OK, since the crop
            // box is sized from the layout.
            await Phone.WaitFor(() => Phone.Screen.Width > 0);
            await Phone.Click(Strings.OK);
            await Phone.WaitForScreen<ConfirmProfileImageView>();
            await Phone.Click(Strings.OK);
            profile = await Phone.WaitForScreen<ProfileView>();
            // UserImages can still be null while loading, and the null-conditional keeps the wait
            // from throwing.
            await Phone.WaitFor(() => profile.ViewModel.UserImages?.Count == 1);
            var first = profile.ViewModel.UserImages[0];
            Assert.Equal(first.Url, profile.ViewModel.User.ImageUrl);

            // Another picture of mine becomes the main one, then the first is removed.
            await Phone.InsertAsync("UserImage", new JObject { ["user"] = Phone.Pointer("_User", me), ["image"] = await Phone.UploadPictureAsync(), ["isActive"] = true });
            // A row inserted straight into the backend is only seen after an explicit reload, run
            // on the main thread.
            await Phone.OnMain(() => profile.ViewModel.LoadDataAsync());
            var second = profile.ViewModel.UserImages.Single(i => i.Id != first.Id);
            await Phone.OnMain(() => profile.ViewModel.MakeMainCommand.Execute(second));
            // The backend user row, not just the view model, must point at the second picture's
            // URL.
            await Phone.WaitForRow("_User", me, r => (string)r["image"]["url"] == second.Url.ToString());
            Assert.Equal(second.Url, profile.ViewModel.User.ImageUrl);

            await Phone.OnMain(() => profile.ViewModel.RemoveImageCommand.Execute(first));
            await Phone.WaitFor(() => profile.ViewModel.UserImages.Count == 1);
            // Removal keeps the UserImage row and clears its isActive flag, and Assert.Single also
            // proves that exactly one row has that objectId.
            Assert.False((bool)Assert.Single(await Phone.Rows("UserImage", new JObject { ["objectId"] = first.Id }))["isActive"]);

            // Taking the log length first lets WaitForLog look only at entries written after the
            // tap.
            var mark = Phone.LogLength;
            await Phone.Tap("DeleteAccountCommand");
            await Phone.WaitForLog(mark, "Please delete my account '" + profile.ViewModel.User.Email + "'");

            await Phone.Tap("LogOutCommand");
            // Logging out returns the profile tab to the picture-method screen, with a single page
            // on its navigation stack and no session left.
            await Phone.WaitForScreen<ProfileImageMethodSelectionView>();
            Assert.Single(Phone.MainView.ProfilePage.Navigation.NavigationStack);
            Assert.False(AppServices.Parse.IsLogged);
        }
    }
}
