/*
 * Renders an ImageCropControl on Android as an image with a red outline for the control's
 * CroppingBox and turns touches into crop box changes. Touch and generic motion events with one
 * pointer go to a GestureDetector whose listener moves the box to the touch point on down and
 * scroll. Events with more pointers go to a ScaleGestureDetector whose listener resizes the box by
 * the pinch scale factor. Any property change on the element invalidates the view, so the outline
 * is redrawn from the box's current values. Both listeners keep the element that was current when
 * OnElementChanged built them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Dorridex.Controls;
using Android.Content;
using Android.Views;
using Android.Graphics;
using System;

[assembly: ExportRenderer(typeof(ImageCropControl), typeof(Dorridex.Droid.Renderers.ImageCropControlRenderer))]

namespace Dorridex.Droid.Renderers
{
    public class ImageCropControlRenderer : ImageRenderer
    {
        private ImageCropSimpleGestureListener _listener;
        private ImageCropScaleGestureListener _listenerscale;
        private GestureDetector _detector;
        private ScaleGestureDetector _scaleGestureDetector;

        public ImageCropControlRenderer()
        {
        }

        /// <summary>
        /// The child image is drawn first, so the outline lands on top of it; the box edges are
        /// used as they are, as canvas coordinates, with a 3-pixel unfilled stroke.
        /// </summary>
        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            var result = base.DrawChild(canvas, child, drawingTime);

            var rect = ((ImageCropControl)Element).CroppingBox;
            var drawingRect = new RectF((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);
            Paint paint = new Paint();
            paint.Color = Android.Graphics.Color.Red;
            paint.StrokeWidth = 3;
            paint.SetStyle(Paint.Style.Stroke);
            canvas.DrawRect(drawingRect, paint);

            return result;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);         

            // The listeners and detectors are rebuilt on every element change so they act on the
            // current element.
            _listener = new ImageCropSimpleGestureListener((ImageCropControl)Element);
            _listenerscale = new ImageCropScaleGestureListener((ImageCropControl)Element);
            _detector = new GestureDetector(_listener);
            _scaleGestureDetector = new ScaleGestureDetector(Forms.Context, _listenerscale);

            // On detach, the renderer's own motion handlers are removed.
            if (e.NewElement == null)
            {

                try
                {
                    GenericMotion -= OnGenericMotion;
                    Touch -= OnTouch;
                }
                catch(Exception ex)
                {

                }
      
            }

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= Element_PropertyChanged;

            // The renderer's handlers are added only on the first attach, so a later element
            // change keeps the earlier subscriptions instead of adding duplicates; the element's
            // handler follows the current element.
            if (e.OldElement == null)
            {
                GenericMotion += OnGenericMotion;
                Touch += OnTouch;
            }

            if (e.NewElement != null)
                e.NewElement.PropertyChanged += Element_PropertyChanged;
        }

        /// <summary>
        /// Any property change triggers a redraw, not only a change to CroppingBox.
        /// </summary>
        private void Element_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Invalidate();
        }

        void OnTouch(object sender, TouchEventArgs touchEventArgs)
        {
            // A pinch reaches the scale detector only through events with two or more pointers;
            // the first finger's down event has one pointer, so it moves the box first.
            if (touchEventArgs.Event.PointerCount == 1)
            {
                _detector.OnTouchEvent(touchEventArgs.Event);
            }
            else
            {
                _scaleGestureDetector.OnTouchEvent(touchEventArgs.Event);
            }
        }

        void OnGenericMotion(object sender, GenericMotionEventArgs genericMotionEventArgs)
        {
            // Uses the same routing by pointer count as OnTouch.
            if (genericMotionEventArgs.Event.PointerCount == 1)
            {
                _detector.OnTouchEvent(genericMotionEventArgs.Event);
            }
            else
            {
                _scaleGestureDetector.OnTouchEvent(genericMotionEventArgs.Event);
            }
        }
    }

    /// <summary>
    /// Passes each pinch step's scale factor to the control, for example 1.1 when the finger span
    /// grew by a tenth since the previous event.
    /// </summary>
    public class ImageCropScaleGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        private ImageCropControl _control;

        public ImageCropScaleGestureListener(ImageCropControl control)
        {
            _control = control;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            _control.UpdateCropRectangleSize(detector.ScaleFactor);
            System.Console.WriteLine("SCALE : " + detector.ScaleFactor);
            // Returning true tells the detector the step was used, so the next factor is measured
            // from this event.
            return true;
        }
    }

    public class ImageCropSimpleGestureListener : GestureDetector.SimpleOnGestureListener
    {
        private ImageCropControl _control;

        public ImageCropSimpleGestureListener(ImageCropControl control)
        {
            _control = control;
        }

        public override bool OnDown(MotionEvent e)
        {
            MotionEvent.PointerCoords pointerCoodrs = new MotionEvent.PointerCoords();

            e.GetPointerCoords(0, pointerCoodrs);

            // The box position is set from the down event's view coordinates.
            _control.UpdateCropRectanglePosition(new Xamarin.Forms.Point()
            {
                X = e.GetX(),
                Y = e.GetY()
            });

            return base.OnDown(e);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            MotionEvent.PointerCoords pointerCoodrs = new MotionEvent.PointerCoords();

            e2.GetPointerCoords(0, pointerCoodrs);

            // The position comes from the current event e2, so the box follows the finger rather
            // than being shifted by distanceX and distanceY.
            _control.UpdateCropRectanglePosition(new Xamarin.Forms.Point()
            {
                X = e2.GetX(),
                Y = e2.GetY()
            });

            return base.OnScroll(e1, e2, distanceX, distanceY);
        }     
    }
}
