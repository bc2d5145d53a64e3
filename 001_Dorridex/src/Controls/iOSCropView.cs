/*
 * A bare View that exposes a bindable CroppingBox rectangle. The rectangle defaults to the empty
 * Rectangle and binds one-way from source to view.
 */
using Xamarin.Forms;

namespace Dorridex.Controls
{
    public class iOSCropView : View
    {
        public static readonly BindableProperty CroppingBoxProperty = BindableProperty.Create<iOSCropView, Rectangle>(
            c => c.CroppingBox, default(Rectangle), BindingMode.OneWay);

        public Rectangle CroppingBox
        {
            get { return (Rectangle)GetValue(CroppingBoxProperty); }
            set { SetValue(CroppingBoxProperty, value); }
        }
    }
}
