/*
 * Sign-up page that gets its view model from ViewBase and hides the navigation bar and back
 * button. Tapping the conditions link opens an external conditions page through Device.OpenUri.
 */
using Dorridex.ViewModels;
using Dorridex.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public abstract class SignUpViewBase : ViewBase<SignUpViewModel>
    {
        protected SignUpViewBase() { }
    }

    public partial class SignUpView : SignUpViewBase
    {
        public SignUpView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            conditionsLink.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.OpenUri(new System.Uri("http://www.conditions-app.example")))
            });
        }
    }
}
