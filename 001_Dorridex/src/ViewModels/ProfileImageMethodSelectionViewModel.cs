/*
 * Lets the user take or pick a profile picture. The action-sheet choice selects the camera or the
 * gallery call, and a failed call shows that source's error popup. A successful stream is resized,
 * cached under "UserImageStream", and followed by a push of the crop page with the same ViewFrom.
 * View must be set before Initialize or ShowImageSelectionDialog runs, since both call into it.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// Takes or chooses a picture, resizes it and opens the crop page; on the signed-out root it
    /// also leads to the log-in page.
    /// </summary>
    public class ProfileImageMethodSelectionViewModel : ViewModelBase
    {
        private ViewFromType _viewFrom;
        private ICommand _imageSelectionCommand;
        private ICommand _loginCommand;

        internal ProfileImageMethodSelectionView View { get; set; }

        internal ViewFromType ViewFrom
        {
            get { return _viewFrom; }
            set
            {
                _viewFrom = value;
                // IsSignedOutRoot is computed from this field, so its binding is notified on every
                // set.
                OnPropertyChanged("IsSignedOutRoot");
            }
        }

        /// <summary>
        /// The page opened without an origin is the Profile tab's root while signed out.
        /// </summary>
        public bool IsSignedOutRoot
        {
            get { return _viewFrom == ViewFromType.FromNewProfile; }
        }

        public ICommand ImageSelectionCommand
        {
            get { return _imageSelectionCommand ?? (_imageSelectionCommand = new Command(async () => await ShowImageSelectionDialog())); }
        }

        public ICommand LoginCommand
        {
            get { return _loginCommand ?? (_loginCommand = new Command(async () => await NavigationService.PushAsync(new LoginView()))); }
        }

        public void Initialize()
        {
            View.ShowTip();
        }

        public async Task ShowImageSelectionDialog()
        {
            var source = await View.DisplayActionSheet(Strings.TakeOrChoosePic, Strings.Cancel, null,
                Strings.TakeNewPic, Strings.ChooseExistingPic);

            // Each branch pairs its platform call with the error text shown if that call fails.
            ServiceResult<Stream> result;
            string error;
            if (source == Strings.TakeNewPic)
            {
                result = await PlatformServices.GetCameraAsync();
                error = Strings.ErrorCamera;
            }
            else if (source == Strings.ChooseExistingPic)
            {
                result = await PlatformServices.GetImageAsync();
                error = Strings.ErrorGallery;
            }
            else
            {
                // Cancel, or a dismissed sheet, matches neither option, so nothing is opened.
                return;
            }

            if (!result.IsSuccess)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, error, Strings.OK);
                return;
            }

            // No stream means the user backed out of the camera or the gallery.
            if (result.Result == null)
                return;

            var resizedResult = await PlatformServices.ResizeImageAsync(result.Result);
            if (!resizedResult.IsSuccess)
            {
                // A failed resize shows the gallery error text even when the picture came from the
                // camera.
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorGallery, Strings.OK);
                return;
            }

            // The stream is cached before the push, so it is already in place when the crop page
            // is built.
            Cache.AddToCache<Stream>("UserImageStream", resizedResult.Result);
            await NavigationService.PushAsync(new ImageCroppingView(ViewFrom));
        }
    }
}
