/*
 * Shows the user's captured image from the data cache and lets them retake it or accept it.
 * Accepting from an existing profile uploads the cropped image, makes it the default image,
 * records an analytics event and opens the profile page. Accepting from a new profile only moves
 * on to profile editing. The shown image and the uploaded one come from different sources: the
 * cache key here and the platform service's own key.
 */
using System.IO;
using System.Threading.Tasks;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex.Views
{
	public partial class ConfirmProfileImageView : ContentPage
	{
		private readonly ViewFromType _viewFrom;
		private readonly IHudService hudService = DependencyService.Get<IHudService>();
		private readonly IParseService parseService = DependencyService.Get<IParseService>();
		private readonly IAnalytics analytics = DependencyService.Get<IAnalytics>();

		public ConfirmProfileImageView(ViewFromType viewfrom)
		{
			InitializeComponent();

			// The cached stream is read once, and the image source's factory returns that same
			// stream object each time it is called.
			var stream = DataCacheService.Default.GetFromCache<Stream>("UserImageStream");
			TheImage.Source = ImageSource.FromStream(() => stream);
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			_viewFrom = viewfrom;
		}

		public bool CustomIsBusy { get; set; }

		public string Message { get; set; }

		private void ReshootButton_OnClicked(object sender, System.EventArgs e)
		{
			// Two pops remove both this page and the one below it from the navigation stack.
			Navigation.PopAsync(true);
			Navigation.PopAsync(true);
		}

		private async void OKButton_OnClicked(object sender, System.EventArgs e)
		{
			// Any other origin value leaves the page where it is.
			switch (_viewFrom)
			{
				case ViewFromType.FromExistingProfile:
					await SaveImageAsync();
					await Navigation.PushAsync(new ProfileView());
					break;
				case ViewFromType.FromNewProfile:
					await Navigation.PushAsync(new EditProfileView());
					break;
			}
		}

		private async Task SaveImageAsync()
		{
			CustomIsBusy = true;
			Message = Strings.SavingImage;

			var service = DependencyService.Get<IParseService>();
			// Reading Result blocks until the platform service has produced the cropped image
			// stream.
			var stream = DependencyService.Get<IPlatformServices>().ImageToStream("CroppedImage").Result;
			var result = await service.SaveUserImageAsync(service.CurrentUser, stream);
			// Only a successful upload goes on to make the saved image the default; a failed one
			// shows an error and stops there.
			if (result.IsSuccess)
				await MakeMainDetailAsync(result.Result);
			else
				await DisplayAlert(Strings.ErrorTitle, Strings.ErrorSavingImage, Strings.OK);

			CustomIsBusy = false;
		}

		private async Task MakeMainDetailAsync(IUserImage image)
		{
			this.hudService.ShowLoading(Strings.ChangingDetail);
			// Starts as a failure so that, unless the delegate assigns a new result, the error
			// alert shows and no analytics event is sent.
			var result = ServiceResult.CreateFail("Error");
			await ServiceOperation.ExecuteAsync("ChangeMainDetail", async () =>
			{
				result = await parseService.SetDefaultImageAsync(image);
			}, "Loading", false);
			this.hudService.DismissLoading();
			if (!result.IsSuccess)
				await DisplayAlert(Strings.ErrorTitle, Strings.ErrorSettingDefaultImage, Strings.OK);

			// City and country are joined with a comma, with missing parts as empty text: a city
			// of Lyon with no country gives "Lyon, ".
			if (result.IsSuccess)
				await this.analytics.TrackEventAsync("ChangeMainDetail", new System.Collections.Generic.Dictionary<string, string>()
				                                                          {
				                                                          	  { "age", this.parseService.CurrentUser.Age.ToString() },
				                                                          	  { "gender", this.parseService.CurrentUser.Gender.ToString() },
				                                                          	  { "city", string.Format("{0}, {1}", this.parseService.CurrentUser.City ?? "", this.parseService.CurrentUser.Country ?? "") },
				                                                          	  { "device", Device.OS.ToString() }
				                                                          });
		}
	}
}
