/*
 * Page for starting a challenge. Its optional flag tells the view model whether this is a repeat
 * challenge, and it is set after ViewBase has created that view model.
 */
using Dorridex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public abstract class StartChallengeViewBase : ViewBase<StartChallengeViewModel>
    {
        protected StartChallengeViewBase() { }
    }

    public partial class StartChallengeView : StartChallengeViewBase
    {
        public StartChallengeView (bool challengeAgain = false)
        {
            InitializeComponent ();

            ViewModel.IsChallengeAgain = challengeAgain;
        }
    }
}
