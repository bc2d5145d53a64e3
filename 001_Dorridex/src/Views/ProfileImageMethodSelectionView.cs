/*
 * Lets the user choose how to get a profile image, passing the caller's origin to the view model
 * so later steps know where the flow began. The parameterless constructor defaults to
 * FromNewProfile. Each appearance runs base loading, then ViewModel.Initialize.
 */
using System;

using Dorridex.Controls;
using Dorridex.ViewModels;
using Dorridex.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public abstract class ProfileImageMethodSelectionViewBase : ViewBase<ProfileImageMethodSelectionViewModel>
    {
        protected ProfileImageMethodSelectionViewBase() { }
    }

    public partial class ProfileImageMethodSelectionView : ProfileImageMethodSelectionViewBase
    {
        ViewFromType _viewFrom;

        public ProfileImageMethodSelectionView() : this(ViewFromType.FromNewProfile) { }

        public ProfileImageMethodSelectionView(ViewFromType viewfrom)
        {
            InitializeComponent();

            _viewFrom = viewfrom;
            ViewModel.ViewFrom = viewfrom;
            ViewModel.View = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.Initialize();
        }

        /// <summary>
        /// Shows the photo tip once, setting the stored flag right away; tapping the tip opens the
        /// image selection dialog.
        /// </summary>
        public void ShowTip()
        {
            if (!AppProperties.UserHasSeenPicSelectionTip)
            {
                Tip.ShowTip(Strings.TakeAPicTitle + " " + Strings.TakeAPicDescription, async () => { await ViewModel.ShowImageSelectionDialog(); });
                AppProperties.UserHasSeenPicSelectionTip = true;
            }
        }
    }
}
