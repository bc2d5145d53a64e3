/*
 * An Image that holds a crop rectangle. The rectangle gets a fixed starting size on the first
 * layout with a real size. It can then be moved to center on a touch point, or grown and shrunk by
 * a scale. Both are kept inside the control's size times the cached "ScreenDensity" value. Changes
 * are announced by raising property-changed for "CroppingBox" by hand.
 */
using Xamarin.Forms;
using Dorridex.Services;

namespace Dorridex.Controls
{
    public class ImageCropControl : Image
    {
        public Rectangle CroppingBox { get; set; }
        private bool _firsttime = true;
        /// <summary>
        /// Base box that resize steps are measured from. It is set on first layout and after each
        /// move, but not after a resize.
        /// </summary>
        private Rectangle originalCroppingBox;

        public ImageCropControl()
        {
        }

        public static readonly BindableProperty CroppingBoxProperty = BindableProperty.Create<ImageCropControl, Rectangle>(
            c => c.CroppingBox, default(Rectangle), BindingMode.OneWay);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs once, and only after the control has a non-zero size. Later layouts leave the
            // box alone.
            if (_firsttime && width > 0 && height > 0)
            {
                originalCroppingBox = CroppingBox = new Rectangle(0, 0, 312.291, 150);
                _firsttime = false;
            }
        }



        public void UpdateCropRectanglePosition(Point newpoint)
        {
            // The factor scales the control size into the box's units. On iOS the touch point is
            // scaled too, while other platforms use it as given.
            var factor = DataCacheService.Default.GetFromCache<double>("ScreenDensity");
            var maxWidth = Width * factor;
            var maxHeight = Height * factor;
            // Subtracting half the box size centers the box on the point.
            var halfHeight = CroppingBox.Height / 2;
            var halfWidth = CroppingBox.Width / 2;
            double newLeft, newTop;
           if (Device.OS == TargetPlatform.iOS)
            {
                newLeft = newpoint.X * factor-halfWidth;
                newTop = newpoint.Y *factor- halfHeight;
            }
            else
            {
                newLeft = newpoint.X- halfWidth;
                newTop = newpoint.Y- halfHeight;
            }
            
            //check to not go out of the screen
            newLeft = (newLeft >=0  && newLeft + CroppingBox.Width <= maxWidth)
                ? newLeft
                : (newLeft <0)?0:(newLeft - (newLeft + CroppingBox.Width - maxWidth));
            // An overflow is clamped flush to the far edge. For example, with maxHeight 600,
            // height 150 and newTop 500, the result is 500 - (650 - 600) = 450. A negative value
            // becomes 0.
            newTop = (newTop >= 0 && newTop + CroppingBox.Height <= maxHeight)
                 ? newTop
                 : ((newTop < 0) ?0:   (newTop - (newTop + CroppingBox.Height - maxHeight)));
            
            // Moving also resets the base box, so the next resize starts from the new position.
            originalCroppingBox = CroppingBox= new Rectangle(newLeft,newTop,CroppingBox.Width,CroppingBox.Height);
            OnPropertyChanged("CroppingBox");
        }

        public void UpdateCropRectangleSize(double scale)
        {
            var factor = DataCacheService.Default.GetFromCache<double>("ScreenDensity");
            // Each call grows or shrinks by a fifth of the change the scale would make to the base
            // box. For example, height 150 at scale 1.2 gives (180 - 150) / 5 = 6, and Inflate(…,
            // 3) adds 3 on each side.
            var hStep = (originalCroppingBox.Width*scale - originalCroppingBox.Width);
            var vStep = (originalCroppingBox.Height*scale - originalCroppingBox.Height);

            hStep = hStep / 5;
            vStep = vStep / 5;


           var maxWidth = Width * factor;
            var maxHeight = Height * factor;

            var newBox = CroppingBox.Inflate(hStep/2, vStep/2);
            //check width & hight
            if (newBox.Width > maxWidth || newBox.Height < 150)
                return;

            //check to not go out of the screen
            if (newBox.Left < 0)
            {
                // Out-of-bounds boxes are shifted back inside, not shrunk.
                newBox = newBox.Offset(-newBox.Left, 0);
            }
            if (newBox.Top < 0)
            {
                newBox = newBox.Offset(0, -newBox.Top);
            }
            if (newBox.Right > maxWidth)
            {
                newBox = newBox.Offset(maxWidth - newBox.Right, 0);
            }
            if (newBox.Bottom > maxHeight)
            {
                newBox = newBox.Offset(0, maxHeight - newBox.Bottom);
            }


            // The base box is not updated here, so each step stays relative to it.
            CroppingBox = newBox;
            OnPropertyChanged("CroppingBox");


        }
    }



}
