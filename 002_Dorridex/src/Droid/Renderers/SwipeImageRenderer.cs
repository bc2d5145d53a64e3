/*
 * Renders SwipeImage as an image whose touch events all go to a gesture detector, which runs the
 * element's swipe-left or swipe-right action on a horizontal fling.
 */
using Android.Views;
using Dorridex.Controls;
using Dorridex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SwipeImage), typeof(SwipeImageRenderer))]

namespace Dorridex.Droid.Renderers
{
    public class SwipeImageRenderer : ImageRenderer
    {
        private SwipeImageSwipeGestureListener _listener;
        private GestureDetector _detector;

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            // The detector is built only on the first attach, so the actions read from the first
            // element are kept after later changes.
            if (e.OldElement != null)
                return;

            var element = Element as SwipeImage;

            _listener = new SwipeImageSwipeGestureListener(element.SwipeLeftAction, element.SwipeRightAction);
            _detector = new GestureDetector(_listener); 
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Base handling is skipped; the detector's result, true on down from the listener's
            // OnDown, decides whether the view keeps receiving the gesture.
            return _detector.OnTouchEvent(e);
        }
    }
}
