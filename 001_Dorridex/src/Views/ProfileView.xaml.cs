/*
 * Profile page code-behind; the constructor only loads its markup.
 */
namespace Dorridex.Views
{
	public partial class ProfileView : ProfileViewBase
	{
		public ProfileView()
		{
			InitializeComponent();
		}
	}
}
