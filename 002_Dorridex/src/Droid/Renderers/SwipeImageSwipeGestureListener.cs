/*
 * Turns a mostly horizontal fling into a call to one of the two actions passed to the constructor.
 */
using System;
using Android.Views;

namespace Dorridex.Droid.Renderers
{
    public class SwipeImageSwipeGestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// The distances are compared with MotionEvent coordinates in pixels, and the velocity
        /// threshold with fling velocity in pixels per second.
        /// </summary>
        private const int SWIPE_MIN_DISTANCE = 120;
        private const int SWIPE_MAX_OFF_PATH = 250;
        private const int SWIPE_THRESHOLD_VELOCITY = 100;

        private readonly Action _swipeLeft;
        private readonly Action _swipeRight;

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            try
            {
                // A fling that drifts more than 250 vertically counts as neither swipe.
                if (Math.Abs(e1.GetY() - e2.GetY()) > SWIPE_MAX_OFF_PATH)
                {
                    return false;
                }

                // For example, a fling from X 400 to X 200 at velocity -800 moves 200 > 120
                // leftward with |velocity| > 100, so it runs the left action.
                if ((e1.GetX() - e2.GetX()) > SWIPE_MIN_DISTANCE && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    if (_swipeLeft != null)
                    {
                        _swipeLeft();
                    }
                }
                else if ((e2.GetX() - e1.GetX()) > SWIPE_MIN_DISTANCE && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    if (_swipeRight != null)
                    {
                        _swipeRight();
                    }
                }
            }
            catch (Exception ex) { }

            // True is returned for every fling, including one that matched neither direction.
            return true;
        }

        public override bool OnDown(MotionEvent e)
        {
            // Returning true on down lets SwipeImageRenderer report the event as handled, so the
            // later events of the gesture reach the detector and a fling can be reported.
            return true;
        }

        public SwipeImageSwipeGestureListener(Action swipeleft, Action swiperight)
        {
            _swipeLeft = swipeleft;
            _swipeRight = swiperight;

        }
    }
}
