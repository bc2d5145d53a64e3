/*
 * Swaps the action bar tab icons of a TabbedPage on Android to show which tab is selected. On
 * attach it registers for global layout callbacks and page changes. The first global layout whose
 * navigation mode is not standard calls ActionBarTabsSetup, which marks tab 0 selected and the
 * rest unselected. After that, each page change waits 200 ms and then, on the main thread, gives
 * the previous tab its unselected icon and the new tab its selected icon. The callbacks share
 * _isFirstDesign and _oldSelectedPage, and detaching, element changes and some visibility changes
 * set _isFirstDesign again so the setup reruns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Runtime;
using Android.Views;
using Dorridex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.App;
using Activity = Android.App.Activity;
using System.Threading.Tasks;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(ExtendedTabbedRenderer))]

namespace Dorridex.Droid.Renderers
{
    public class ExtendedTabbedRenderer : TabbedRenderer, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private bool _isFirstDesign = true;
        /// <summary>
        /// -1 means no tab has been recorded yet, so the icon swap has nothing to unselect.
        /// </summary>
        private int _oldSelectedPage = -1;

        /// <summary>
        /// Entries are indexed by tab position in both lists, so they cover tabs 0 to 3.
        /// </summary>
        List<int> _unselectedIcons = new List<int> {
            Resource.Drawable.tab1,
            Resource.Drawable.tab3,
            Resource.Drawable.tab5,
            Resource.Drawable.tab7,
        };

        List<int> _selectedIcons = new List<int>
        {
            Resource.Drawable.tab2,
            Resource.Drawable.tab4,
            Resource.Drawable.tab6,
            Resource.Drawable.tab8,
        };

        private Activity _activity;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            Trace.WriteLine ("OnElementChanged : " + _oldSelectedPage + ", " + Element?.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);

            // Unsubscribing from the old element before subscribing the new one keeps a single
            // layout listener and page-change handler.
            if (e.OldElement != null)
            {
                ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
                e.OldElement.CurrentPageChanged -= Element_CurrentPageChanged;
            }

            if (e.NewElement != null)
            {
                ViewTreeObserver.AddOnGlobalLayoutListener(this);
                Element.CurrentPageChanged += Element_CurrentPageChanged;
            }

            // Every element change makes the next global layout run the icon setup again.
            _isFirstDesign = true;

            // Every icon update goes through this activity's action bar; it is null when Context
            // is not an Activity.
            _activity = Context as Activity;
        }

        async void Element_CurrentPageChanged (object sender, EventArgs e)
        {
            Trace.WriteLine ("Element_CurrentPageChanged : " + _oldSelectedPage + ", " + Element.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);

            int index = Element.Children.IndexOf (Element.CurrentPage);

            // The previous tab is taken before the new one is recorded, so the icons set after the
            // wait unselect the tab that was selected.
            int oldIndex = _oldSelectedPage;
            _oldSelectedPage = index;

            // The icons are set after a short wait and on the main thread.
            await Task.Delay (200);
            Device.BeginInvokeOnMainThread (() => 
            {
                // Moving from tab 1 to tab 2, for example, gives tab 1 _unselectedIcons[1] and tab
                // 2 _selectedIcons[2]; on the first change after a reset, oldIndex is -1 and only
                // the new tab changes.
                if (oldIndex >= 0) {
                    _activity.ActionBar.GetTabAt (oldIndex).SetIcon (_unselectedIcons [oldIndex]);
                }

                _activity.ActionBar.GetTabAt (index).SetIcon (_selectedIcons [index]);
            });
        }

        protected override void OnVisibilityChanged(Android.Views.View changedView, [GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);

            Trace.WriteLine ("OnVisibilityChanged : " + _oldSelectedPage + ", " + Element.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);

            // The flag is reset only while no tab is recorded, so a setup that has already run is
            // not repeated here.
            if (_oldSelectedPage < 0)
            {
                _isFirstDesign = true;
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            Trace.WriteLine ("OnDetachedFromWindow : " + _oldSelectedPage + ", " + Element.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);

            _isFirstDesign = true;
        }

        void ActionBarTabsSetup(ActionBar actionBar)
        {
            // With no tabs yet, _isFirstDesign stays true so a later layout pass tries again.
            if (actionBar.TabCount == 0)
                return;

            Trace.WriteLine ("ActionBarTabsSetup : " + _oldSelectedPage + ", " + Element.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);


            // The icons are applied later on the main thread, while the state below changes at
            // once so the next layout pass does not rerun the setup.
            Device.BeginInvokeOnMainThread (() =>
            {
                _activity.ActionBar.GetTabAt (0).SetIcon (_selectedIcons [0]);

                for (int i = 1; i < actionBar.TabCount; i++)
                {
                    _activity.ActionBar.GetTabAt(i).SetIcon (_unselectedIcons[i]);
                }
            });



            // Tab 0 is recorded as selected to match the icons just set, so the first page change
            // unselects tab 0.
            _oldSelectedPage = 0;
            _isFirstDesign = false;

            actionBar.NavigationMode = ActionBarNavigationMode.Tabs;
        }

        /// <summary>
        /// Called on every layout pass of the view tree, so it only does work while _isFirstDesign
        /// is set and the action bar is not in standard mode.
        /// </summary>
        public void OnGlobalLayout ()
        {
            if (_activity.ActionBar.NavigationMode == ActionBarNavigationMode.Standard) {
                return;
            }


            Trace.WriteLine ("OnGlobalLayout : " + _oldSelectedPage + ", " + Element.Children.IndexOf (Element.CurrentPage) + ", " + _isFirstDesign);

            if (_isFirstDesign)
            {
                ActionBarTabsSetup(_activity.ActionBar);
            }
        }    
    }
}
