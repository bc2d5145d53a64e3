/*
 * Checks Android renderers behind custom controls: tab icons that follow the selected tab, a list
 * button that cannot take focus, swipe paging on the received-challenge image, and touch and pinch
 * handling on the crop control. Touch builds raw MotionEvents that are dispatched straight to a
 * renderer's native view, so each gesture runs through that renderer's own touch handling. Each
 * test first waits for the renderer it needs, because an element may not have one yet when its
 * screen appears.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Dorridex.Controls;
using Dorridex.Droid;
using Dorridex.Droid.Renderers;
using Dorridex.Resources;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using View = Android.Views.View;

namespace Dorridex.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// Reads the icon resource id of each action bar tab, in tab order.
        /// </summary>
        static int[] TabIcons()
        {
            var bar = Phone.Activity.ActionBar;
            return Enumerable.Range(0, bar.TabCount).Select(i => bar.GetTabAt(i).Icon).ToArray();
        }

        /// <summary>
        /// Returns null when there is no renderer and also when it is not a T, which lets the waits
        /// poll until the right one appears.
        /// </summary>
        static T RendererOf<T>(Element element) where T : class
        {
            return DeviceScreen.RendererOf(element) as T;
        }

        /// <summary>
        /// xy holds flat coordinate pairs, so Touch(0, Down, 300, 200) makes one pointer at (300,
        /// 200) and four numbers make two pointers. The pair count uses integer division, so an odd
        /// trailing number is ignored.
        /// </summary>
        static MotionEvent Touch(long time, MotionEventActions action, params float[] xy)
        {
            var pointers = Enumerable.Range(0, xy.Length / 2).Select(i => new MotionEvent.PointerCoords { X = xy[2 * i], Y = xy[2 * i + 1] }).ToArray();
            return MotionEvent.Obtain(0, time, action, pointers);
        }

        [Fact]
        public async Task TabIconsFollowTheSelectedTab()
        {
            await Phone.StartAsync();
            // The first wait checks the starting icons. Selecting the chat page then swaps the
            // first and third icons, tab2 to tab1 and tab5 to tab6, while the second and fourth
            // stay the same.
            await Phone.WaitFor(() => TabIcons().SequenceEqual(new[] { Resource.Drawable.tab2, Resource.Drawable.tab3, Resource.Drawable.tab5, Resource.Drawable.tab7 }));

            await Phone.OnMain(() => Phone.MainView.SelectChatPage());
            await Phone.WaitFor(() => TabIcons().SequenceEqual(new[] { Resource.Drawable.tab1, Resource.Drawable.tab3, Resource.Drawable.tab6, Resource.Drawable.tab7 }));
        }

        [Fact]
        public async Task ListButtonsTakeNoFocusAndASwipePagesTheChallenges()
        {
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            // Two challenges are seeded so a swipe has another challenge to move to.
            await Phone.SendChallengeAsync(bob, me, 1);
            await Phone.SendChallengeAsync(bob, me, 2);
            await Phone.InsertAsync("UserImage", new JObject { ["user"] = Phone.Pointer("_User", me), ["image"] = await Phone.UploadPictureAsync(), ["isActive"] = true });

            await Phone.OnMain(() => Phone.MainView.SelectProfilePage());
            var profile = await Phone.WaitForScreen<ProfileView>();
            await Phone.OnMain(() => profile.ViewModel.LoadDataAsync());
            var list = Phone.Descendants(profile).OfType<ListView>().Single();
            // The profile list gets one templated cell, for the one inserted picture.
            await Phone.WaitFor(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Count == 1);
            var button = ((ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[0]).View.LogicalChildren.OfType<ListButton>().First();
            await Phone.WaitFor(() => RendererOf<ListButtonRenderer>(button) != null);
            // The button's native control must not be focusable.
            Assert.False(RendererOf<ListButtonRenderer>(button).Control.Focusable);

            await Phone.OnMain(() => Phone.MainView.SelectNotificationPage());
            await Phone.WaitForScreen<NotificationView>();
            await Phone.Tap("ChallengesReceivedCommand");
            var page = await Phone.WaitForScreen<ChallengeReceivedView>();
            await Phone.WaitFor(() => page.ViewModel.CurrentChallenge != null);
            var first = page.ViewModel.CurrentChallenge;
            var image = Phone.Descendants(page).OfType<SwipeImage>().Single();
            await Phone.WaitFor(() => RendererOf<SwipeImageRenderer>(image) != null);
            // The same renderer is taken as a native View so touches can be dispatched to it.
            var renderer = RendererOf<View>(image);

            await Phone.OnMain(() =>
            {
                // A move 200 to the left within 100 ms must change the current challenge, and a
                // vertical drift of 10 must not stop it counting as a horizontal swipe.
                renderer.DispatchTouchEvent(Touch(0, MotionEventActions.Down, 300, 200));
                renderer.DispatchTouchEvent(Touch(100, MotionEventActions.Up, 100, 210));
            });
            await Phone.WaitFor(() => page.ViewModel.CurrentChallenge != first);
            await Phone.OnMain(() =>
            {
                renderer.DispatchTouchEvent(Touch(0, MotionEventActions.Down, 100, 200));
                // The reverse swipe, to the right, must bring back the first challenge, and with
                // only two challenges that also holds if paging wraps.
                renderer.DispatchTouchEvent(Touch(100, MotionEventActions.Up, 300, 210));
            });
            await Phone.WaitFor(() => page.ViewModel.CurrentChallenge == first);
        }

        [Fact]
        public async Task OnTheCropControlATouchMovesTheBoxAndAPinchResizesIt()
        {
            System.Environment.SetEnvironmentVariable("DORRIDEX_CAMERA", Phone.Picture);
            await Phone.StartSignedOutAsync();
            // The two primed answers take the signed-out profile tab through to the cropping
            // screen with a camera picture.
            Phone.WillAnswer(Strings.OK, Strings.TakeNewPic);
            await Phone.OnMain(() => Phone.MainView.SelectProfilePage());
            var page = await Phone.WaitForScreen<ImageCroppingView>();
            var crop = Phone.Descendants(page).OfType<ImageCropControl>().Single();
            await Phone.WaitFor(() => crop.CroppingBox.Width > 0 && RendererOf<ImageCropControlRenderer>(crop) != null);
            var renderer = RendererOf<View>(crop);
            var cropView = Phone.Descendants(page).OfType<iOSCropView>().Single();
            // Binding the crop view to the control's CroppingBox checks that each box change is
            // published as a property change.
            await Phone.OnMain(() => cropView.SetBinding(iOSCropView.CroppingBoxProperty, new Binding(nameof(ImageCropControl.CroppingBox), source: crop)));

            await Phone.OnMain(() => renderer.DispatchTouchEvent(Touch(0, MotionEventActions.Down, 200, 300)));
            // A single touch centres the box on the touch point at an unchanged size: x = 200 −
            // 312.291/2 and y = 300 − 150/2 = 225.
            Assert.Equal(new Rectangle(200 - 312.291 / 2, 225, 312.291, 150), crop.CroppingBox);
            Assert.Equal(crop.CroppingBox, cropView.CroppingBox);

            await Phone.OnMain(() =>
            {
                // Two fingers 100 apart, at x 150 and 250, spread to 100 and 300, a factor of 2.
                // The box grows by a fifth of the increase, 1 + 1/5 = 1.2, and keeps its centre at
                // (200, 300).
                renderer.DispatchTouchEvent(Touch(0, MotionEventActions.PointerDown, 150, 300, 250, 300));
                renderer.DispatchTouchEvent(Touch(50, MotionEventActions.Move, 100, 300, 300, 300));
            });
            Assert.Equal(312.291 * 1.2, crop.CroppingBox.Width, 3);
            Assert.Equal(150 * 1.2, crop.CroppingBox.Height, 3);
            Assert.Equal(new Point(200, 300), crop.CroppingBox.Center);

            // The same spread in four moves: each factor is relative to the previous move
            // (1.25, 1.2, 7/6, 8/7), and the box grows by a fifth of each.
            await Phone.OnMain(() =>
            {
                // Lifting the fingers and putting them down again resets the reference spread to
                // 100. The four moves then widen it by 25 each time, up to 200.
                renderer.DispatchTouchEvent(Touch(60, MotionEventActions.PointerUp, 100, 300, 300, 300));
                renderer.DispatchTouchEvent(Touch(70, MotionEventActions.PointerDown, 150, 300, 250, 300));
                for (var step = 1; step <= 4; step++)
                    renderer.DispatchTouchEvent(Touch(70 + 10 * step, MotionEventActions.Move, 150 - 12.5f * step, 300, 250 + 12.5f * step, 300));
            });
            // The increases are summed onto the original 312.291 width rather than compounding.
            // 0.25 + 0.2 + 1/6 + 1/7 ≈ 0.7595, a fifth is ≈ 0.1519, so the width is about 312.291
            // × 1.3519 ≈ 422.19.
            Assert.Equal(312.291 * (1.2 + (0.25 + 0.2 + 1 / 6.0 + 1 / 7.0) / 5), crop.CroppingBox.Width, 3);
        }
    }
}
