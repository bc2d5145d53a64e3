/*
 * Renders ListButton as a standard button whose native control cannot take focus.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Dorridex.Controls;
using Dorridex.Droid.Renderers;

[assembly: ExportRenderer(typeof(ListButton), typeof(ListButtonRenderer))]

namespace Dorridex.Droid.Renderers
{
    public class ListButtonRenderer : ButtonRenderer
    {
        protected  override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // This runs after the base call, which sets up Control.
            Control.Focusable = false;
        }
    }
}
