using System.IO;
using Dorridex.Services;
using Dorridex.ViewModels;
using Xamarin.Forms;

namespace Dorridex.Views
{
	/// <summary>
	/// Shows the cropped answer picture; OK answers the challenge with it.
	/// </summary>
	public partial class ChallengeAnswerConfirmationView : ContentPage
	{
		public ChallengeAnswerConfirmationView()
		{
			InitializeComponent();

			var stream = DataCacheService.Default.GetFromCache<Stream>("ChallengeRespondImage");
			TheImage.Source = ImageSource.FromStream(() => stream);
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
		}

		private void ReshootButton_OnClicked(object sender, System.EventArgs e)
		{
			// Back past this page and the crop page.
			Navigation.PopAsync(true);
			Navigation.PopAsync(true);
		}

		private async void OKButton_OnClicked(object sender, System.EventArgs e)
		{
			await SelectExistingPictureViewModel.AnswerChallengeAsync(null);
		}
	}
}
