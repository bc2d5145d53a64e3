// Stand-in for Android.Views: views, their events, and the gesture detectors that turn motion
// events into the listener calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6
    }

    public class View
    {
        public View()
        {
            Context = Android.App.Application.Context;
        }

        public Context Context { get; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public bool Focusable { get; set; } = true;

        public int InvalidateCount { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        public void Invalidate()
        {
            // This only counts calls; Android's invalidate schedules a redraw.
            InvalidateCount++;
        }

        /// <summary>
        /// A touch goes to the Touch handlers when there are any, else to OnTouchEvent.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                // If the handlers leave Handled false, this gives false without trying
                // OnTouchEvent, whereas Android calls onTouchEvent when the touch listener returns
                // false.
                return args.Handled;
            }
            return OnTouchEvent(e);
        }

        public bool DispatchGenericMotionEvent(MotionEvent e)
        {
            var args = new GenericMotionEventArgs(true, e);
            GenericMotion?.Invoke(this, args);
            // With no handler this still gives true, whereas Android falls back to
            // onGenericMotionEvent, which returns false by default.
            return args.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public void Draw(Canvas canvas)
        {
            DrawChild(canvas, this, Environment.TickCount64);
        }

        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            return true;
        }

        public void SetVisibility(ViewStates visibility)
        {
            // Nothing is stored, and the hook runs even when the state is unchanged; Android calls
            // onVisibilityChanged only on a change.
            OnVisibilityChanged(this, visibility);
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        public void DetachFromWindow()
        {
            OnDetachedFromWindow();
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewTreeObserver
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Remove(listener);
        }

        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in _listeners.ToArray())
                listener.OnGlobalLayout();
        }
    }

    public class MotionEvent
    {
        PointerCoords[] _pointers;

        public MotionEventActions Action { get; private set; }
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }

        public int PointerCount
        {
            get { return _pointers.Length; }
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return Obtain(downTime, eventTime, action, new[] { new PointerCoords { X = x, Y = y } });
        }

        /// <summary>
        /// An event of several pointers, as a pinch gives.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, PointerCoords[] pointers)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _pointers = pointers };
        }

        public float GetX()
        {
            return _pointers[0].X;
        }

        public float GetY()
        {
            return _pointers[0].Y;
        }

        public float GetX(int pointerIndex)
        {
            return _pointers[pointerIndex].X;
        }

        public float GetY(int pointerIndex)
        {
            return _pointers[pointerIndex].Y;
        }

        public void GetPointerCoords(int pointerIndex, PointerCoords outPointerCoords)
        {
            outPointerCoords.X = _pointers[pointerIndex].X;
            outPointerCoords.Y = _pointers[pointerIndex].Y;
        }

        public class PointerCoords
        {
            public float X { get; set; }
            public float Y { get; set; }
        }
    }

    /// <summary>
    /// Turns one-pointer motion into down, scroll and fling calls.
    /// </summary>
    public class GestureDetector
    {
        const float TouchSlop = 8;
        const float MinimumFlingVelocity = 50;

        readonly IOnGestureListener _listener;
        MotionEvent _down;
        MotionEvent _last;
        bool _scrolling;

        public GestureDetector(IOnGestureListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Only three of Android's six OnGestureListener callbacks exist here, so taps, show-press
        /// and long-press are never reported.
        /// </summary>
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _down = _last = e;
                    _scrolling = false;
                    return _listener.OnDown(e);
                case MotionEventActions.Move:
                    if (_down == null)
                        return false;
                    if (!_scrolling && Math.Abs(e.GetX() - _down.GetX()) < TouchSlop && Math.Abs(e.GetY() - _down.GetY()) < TouchSlop)
                        return false;
                    _scrolling = true;
                    var handled = _listener.OnScroll(_down, e, _last.GetX() - e.GetX(), _last.GetY() - e.GetY());
                    _last = e;
                    return handled;
                case MotionEventActions.Up:
                    if (_down == null)
                        return false;
                    // Velocity is the average over the whole gesture in pixels per second, so 300
                    // px in 500 ms gives 600. Slop and minimum fling speed are fixed pixel values
                    // here, whereas Android takes recent speed from a VelocityTracker and scales
                    // its thresholds by screen density.
                    var seconds = Math.Max(1, e.EventTime - _down.EventTime) / 1000f;
                    var velocityX = (e.GetX() - _down.GetX()) / seconds;
                    var velocityY = (e.GetY() - _down.GetY()) / seconds;
                    var down = _down;
                    _down = null;
                    if (Math.Abs(velocityX) > MinimumFlingVelocity || Math.Abs(velocityY) > MinimumFlingVelocity)
                        return _listener.OnFling(down, e, velocityX, velocityY);
                    return false;
                default:
                    return false;
            }
        }

        public class SimpleOnGestureListener : IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Turns two-pointer motion into scale calls; ScaleFactor is the span now over the span when
    /// the listener last took a call.
    /// </summary>
    public class ScaleGestureDetector
    {
        readonly IOnScaleGestureListener _listener;
        float _previousSpan;
        bool _inProgress;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            _listener = listener;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScaleBegin(ScaleGestureDetector detector);
            bool OnScale(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public float ScaleFactor { get; private set; } = 1;

        public bool OnTouchEvent(MotionEvent e)
        {
            // Any PointerUp ends the gesture, even with more than two pointers down, where Android
            // goes on with the rest. The span uses only the first two pointers, where Android
            // averages every pointer's distance from their focus.
            if (e.PointerCount < 2 || e.Action == MotionEventActions.PointerUp || e.Action == MotionEventActions.Up)
            {
                if (_inProgress)
                    _listener.OnScaleEnd(this);
                _inProgress = false;
                return false;
            }

            var span = (float)Math.Sqrt(Math.Pow(e.GetX(1) - e.GetX(0), 2) + Math.Pow(e.GetY(1) - e.GetY(0), 2));
            if (!_inProgress)
            {
                _previousSpan = span;
                ScaleFactor = 1;
                _inProgress = _listener.OnScaleBegin(this);
                return _inProgress;
            }

            ScaleFactor = _previousSpan > 0 ? span / _previousSpan : 1;
            if (_listener.OnScale(this))
                _previousSpan = span;
            return true;
        }

        public class SimpleOnScaleGestureListener : IOnScaleGestureListener
        {
            public virtual bool OnScaleBegin(ScaleGestureDetector detector)
            {
                return true;
            }

            public virtual bool OnScale(ScaleGestureDetector detector)
            {
                return false;
            }

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }
}
