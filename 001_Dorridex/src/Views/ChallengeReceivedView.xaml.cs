/*
 * Ties the received-challenge page to its view model: swipes on the sender image run the next and
 * previous commands, the view model gets this page and the list, and each appearance refreshes the
 * shown challenge's state.
 */
using System.Collections.Generic;
using Dorridex.Models;

namespace Dorridex.Views
{
	public abstract class ChallengeReceivedViewBase : ViewBase<ViewModels.ChallengeReceivedViewModel> {}

	public partial class ChallengeReceivedView : ChallengeReceivedViewBase
	{
		public ChallengeReceivedView(List<IUserChallenge> challengesReceived)
		{
			InitializeComponent();

			SenderImage.SwipeLeftAction = () => ViewModel.NextChallengesCommand.Execute(null);
			SenderImage.SwipeRightAction = () => ViewModel.PreviousChallengesCommand.Execute(null);

			ViewModel.View = this;
			ViewModel.Initialize(challengesReceived);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ViewModel.ShowChallengeState();
		}
	}
}
