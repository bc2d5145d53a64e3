/*
 * Code-behind for the profile editing page, which hides the navigation bar and clears entry focus
 * when a gender is chosen.
 */
using Xamarin.Forms;

namespace Dorridex.Views
{
	public abstract class EditProfileViewBase : ViewBase<ViewModels.EditProfileViewModel> {}

	public partial class EditProfileView : EditProfileViewBase
	{
		public EditProfileView()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
		}

		private void OnGenderSelected(object sender, System.EventArgs e)
		{
			//Remove focus so suggestions aren't displayed from previous focused element
			NameEntry.Unfocus();
			// Both entries are unfocused because either could hold focus before the gender choice.
			AgeEntry.Unfocus();
		}
	}
}
