/*
 * Shows a cached user image for cropping, then on OK asks the platform service to crop it and
 * routes the result by where the user came from. The constructor reads the image stream from the
 * shared data cache under "UserImageStream". The OK handler writes the cropped stream back to the
 * cache under a key chosen by that origin, so the next page can read it. Cancel just pops this
 * page.
 */
using System;

using Dorridex.Resources;
using Dorridex.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public partial class ImageCroppingView : ContentPage
    {
        /// <summary>
        /// Origin given by the caller; it picks the cache key that receives the cropped image and
        /// the page that follows.
        /// </summary>
        readonly ViewFromType _viewFrom;

        public ImageCroppingView(ViewFromType viewFrom)
        {
            InitializeComponent();

            _viewFrom = viewFrom;

            var stream = DataCacheService.Default.GetFromCache<System.IO.Stream> ("UserImageStream");
            TheImage.Source = ImageSource.FromStream(() => stream);

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            CropView.WidthRequest = TheImage.Width;
            CropView.HeightRequest = TheImage.Height;
        }

        async void OKButton_OnClicked(object sender, EventArgs e)
        {
            ServiceResult<System.IO.Stream> result = null;

            using (var croppedStream = DataCacheService.Default.GetFromCache<System.IO.Stream>("UserImageStream"))
            {
                result = await DependencyService.Get<IPlatformServices>().CropImageAsync("OriginalImage", TheImage.CroppingBox, TheImage.Width);
            }

            // On failure the error text is shown and the user stays on this page, free to retry or
            // cancel.
            if (!result.IsSuccess)
            {
                await DisplayAlert(Strings.ErrorTitle, result.Error, Strings.OK);
                return;
            }

            // FromNewProfile and any other origin go to profile confirmation with the crop stored
            // under "UserImageStream"; only FromChallenge uses "ChallengeRespondImage" and the
            // challenge confirmation page.
            switch (_viewFrom)
            {
                case ViewFromType.FromNewProfile:
                    DataCacheService.Default.AddToCache<System.IO.Stream>("UserImageStream", result.Result); // Save cropped image to be reused
                    await Navigation.PushAsync(new ConfirmProfileImageView(_viewFrom));
                    break;
                case ViewFromType.FromChallenge:
                    DataCacheService.Default.AddToCache<System.IO.Stream>("ChallengeRespondImage", result.Result); // Save cropped image to be reused
                    await Navigation.PushAsync(new ChallengeAnswerConfirmationView());
                    break;
                default:
                    DataCacheService.Default.AddToCache<System.IO.Stream>("UserImageStream", result.Result); // Save cropped image to be reused
                    await Navigation.PushAsync(new ConfirmProfileImageView(_viewFrom));
                    break;
            }
        }

        void CancelButton_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
