/*
 * Hosts two profile lists, local and world, bound through MatchViewModel, and sizes their rows
 * from the page width. The view model gets a reference back to this page so it can call
 * ScrollToTop and the tip methods. On each appearance the rows are resized, selections cleared,
 * base loading started and one-time tips shown according to stored app flags.
 */
using System.Linq;

using Dorridex.Controls;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public abstract class MatchViewBase : ViewBase<MatchViewModel>
    {
        protected MatchViewBase() { }
    }

    public partial class MatchView : MatchViewBase
    {
        public MatchView ()
        {
            InitializeComponent ();
            ViewModel.View = this;

            // Clearing the selection on tap stops a row from staying highlighted after it is
            // tapped.
            LocaListView.ItemTapped += (sender, e) => ((ListView)sender).SelectedItem = null;
            WorldListView.ItemTapped += (sender, e) => ((ListView)sender).SelectedItem = null;

            // Width is -1 when the page first appears, before layout, so the rows are sized again
            // once the page has its width.
            SizeChanged += (sender, e) => LocaListView.RowHeight = WorldListView.RowHeight = (int)(Width / 2.08194);
        }

        protected override void OnAppearing()
        {
            // Row height is the width divided by 2.08194, truncated to int: on a page 375 wide
            // that gives about 180.1, so rows are 180 high.
            double rowsHeight = Width / 2.08194;

            LocaListView.RowHeight = (int)rowsHeight;
            WorldListView.RowHeight = (int)rowsHeight;

            WorldListView.ClearValue(ListView.SelectedItemProperty);
            LocaListView.ClearValue(ListView.SelectedItemProperty);

            base.OnAppearing();
            ShowTipForLoggedUser();
        }

        public void ShowTipForLoggedUser()
        {
            if (AppServices.Parse.IsLogged)
            {
                if (AppProperties.ShowUserHasSeenJustSignedUpTip)
                {
                    Tip.ShowTip(Strings.ProfileCreated);
                    AppProperties.ShowUserHasSeenJustSignedUpTip = false;
                }

                // The challenge tip shows once, because the flag set here blocks it on later
                // appearances.
                if (AppProperties.ShouldShowUserFirstChallengeSentTip && !AppProperties.UserHasSeenFirstChallengeSentTip)
                {
                    Tip.ShowTip(Strings.ChallengeSent);
                    AppProperties.UserHasSeenFirstChallengeSentTip = true;
                }
            }
        }

        public void ShowTipForGuest()
        {
            Tip.ShowTip(Strings.CreateYourProfile);
        }

        public void ScrollToTop()
        {
            // Scrolls only the list currently showing, and only when it has items, because
            // ScrollTo needs an item to scroll to.
            if (ViewModel.IsLocalShowing && ViewModel.LocalProfiles != null && ViewModel.LocalProfiles.Any())
                LocaListView.ScrollTo(ViewModel.LocalProfiles.First(), ScrollToPosition.Start, true);
            else if (!ViewModel.IsLocalShowing && ViewModel.WorldProfiles != null && ViewModel.WorldProfiles.Any())
                WorldListView.ScrollTo(ViewModel.WorldProfiles.First(), ScrollToPosition.Start, true);
        }
	}
}
