/*
 * Login page code-behind that only loads its markup component.
 */
using Xamarin.Forms;

namespace Dorridex.Views
{
	public abstract class LoginViewBase : ViewBase<ViewModels.LoginViewModel> { }

	public partial class LoginView : LoginViewBase
	{
		public LoginView()
		{
			InitializeComponent();
		}
	}
}
