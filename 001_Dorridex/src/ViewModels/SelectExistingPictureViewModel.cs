using System.Collections.Generic;
using System.Threading.Tasks;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// Lists my pictures; choosing one answers the challenge cached as "UserChallengeToAnswer".
    /// </summary>
    public class SelectExistingPictureViewModel : ViewModelBase
    {
        private List<IUserImage> _userImages;
        private IUserImage _selectedImage;

        public SelectExistingPictureViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadUserImages";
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

        public IUserImage SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                if (_selectedImage == value)
                    return;
                _selectedImage = value;
                OnPropertyChanged("SelectedImage");
                if (value != null)
                    AnswerWithSelectedImage(value);
            }
        }

        async void AnswerWithSelectedImage(IUserImage image)
        {
            await AnswerChallengeAsync(image);
        }

        protected override async Task OnLoadData()
        {
            var result = await ParseService.GetUserImagesAsync();
            if (result.IsSuccess)
                UserImages = result.Result;
        }

        /// <summary>
        /// Answers the cached challenge with the image (none: the cropped picture is saved as a new
        /// one), then challenges the sender back; sending or going back returns to the received
        /// challenge. A failed answer shows the error popup and stays.
        /// </summary>
        internal static async Task AnswerChallengeAsync(IUserImage image)
        {
            var navigation = (INavigationService)Application.Current.MainPage;
            var userChallenge = DataCacheService.Default.GetFromCache<IUserChallenge>("UserChallengeToAnswer");

            var result = ServiceResult.CreateFail("Error");
            await ServiceOperation.ExecuteAsync("AnswerChallenge", async () =>
            {
                result = await AppServices.Parse.AnswerChallengeAsync(userChallenge, image);
            }, "Loading", true);

            if (!result.IsSuccess)
            {
                await PopupService.Default.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorSavingImage, Strings.OK);
                return;
            }

            AppProperties.ShouldReloadUserChallenges = true;
            await navigation.PushAsync(new StartChallengeView());
            navigation.NotificationPageRemoveFromNavigationStack(typeof(ChallengeReceivedView), typeof(StartChallengeView));
        }
    }
}
