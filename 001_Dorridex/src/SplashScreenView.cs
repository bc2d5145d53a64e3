/*
 * Shows the splash page, picking its image per platform: Default.png on iOS, splashscreen.png on
 * Android, none on Windows Phone.
 */
namespace Dorridex
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class SplashScreenView : ContentPage
    {
        public SplashScreenView ()
        {
            InitializeComponent ();
            SplashImage.Source = Device.OnPlatform("Default.png", "splashscreen.png", null);
        }
    }
}
