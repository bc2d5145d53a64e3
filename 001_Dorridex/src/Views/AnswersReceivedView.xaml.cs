/*
 * Code-behind for a page that steps through answers to sent challenges, loading them into its view
 * model.
 */
using System.Collections.Generic;
using Dorridex.Models;
using Xamarin.Forms;

namespace Dorridex.Views
{
	public abstract class AnswersReceivedViewBase : ViewBase<ViewModels.AnswersReceivedViewModel> {}

	public partial class AnswersReceivedView : AnswersReceivedViewBase
	{
		public AnswersReceivedView(List<IUserChallenge> challengesSent)
		{
			InitializeComponent();

			// Swiping left moves to the next answer and swiping right goes back.
			AnswerImage.SwipeLeftAction = () => ViewModel.NextAnswerCommand.Execute(null);
			AnswerImage.SwipeRightAction = () => ViewModel.PreviousAnswerCommand.Execute(null);

			ViewModel.Initialize(challengesSent);
		}
	}
}
