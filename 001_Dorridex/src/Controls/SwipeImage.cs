/*
 * An Image with settable callbacks for left and right swipes. Nothing here invokes them.
 */
using System;
using Xamarin.Forms;

namespace Dorridex.Controls
{
    public class SwipeImage: Image
    {
        public Action SwipeLeftAction { get; set; }
        public Action SwipeRightAction { get; set; }
        public SwipeImage()
        {
        }
    }
}
