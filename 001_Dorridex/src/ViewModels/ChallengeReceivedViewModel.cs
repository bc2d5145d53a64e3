/*
 * Shows the challenges a user has received one at a time, with wrapping arrows to step through
 * them, and lets the user answer the shown challenge with a camera, gallery or existing picture,
 * or challenge its sender back. Initialize stores the list and picks a start index. Each move then
 * runs SelectChallengeReceivedToShowAsync, which wraps the index, marks the challenge read through
 * ParseService and refreshes the panel flags. The picture and challenge-again paths write their
 * inputs to the Cache under string keys before pushing the next page.
 */
using System;
using Dorridex.Resources;
using Dorridex.Services;
using Xamarin.Forms;
using System.IO;
using System.Windows.Input;
using Dorridex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorridex.ViewModels
{
	public class ChallengeReceivedViewModel : ViewModelBase
	{
		/// <summary>
		/// Set by Initialize, which uses an empty list in place of null; the Next and Previous
		/// commands rely on Initialize having run first.
		/// </summary>
		private List<IUserChallenge> _challengesReceivedList;
		/// <summary>
		/// Can leave the range 0..Count-1 after Next or Previous until
		/// SelectChallengeReceivedToShowAsync wraps it; it is -1 when the list is empty.
		/// </summary>
		private int _challengeReceivedIndex;

		private IUserChallenge _currentChallenge;
		private ICommand _previousChallengesCommand;
		private ICommand _nextChallengesCommand;
		private ICommand _goBackCommand;
		private IUser _sendingUser;
		private ICommand _cameraCommand;
		private ICommand _existingImageCommand;
		private ICommand _challengeAgainCommand;

		private bool _showTip;
		private bool _showAnswerChallenge;
		private bool _showChallengeAgain;

		/// <summary>
		/// CameraCommand casts this to a Page to show its action sheet, so it must be set before
		/// that command runs.
		/// </summary>
		internal Views.ChallengeReceivedView View { get; set; }

		public IUserChallenge CurrentChallenge {
			get { 
				return _currentChallenge;
			}
			set { 
				_currentChallenge = value;

				// ChallengeLabel and ShowNavigationArrows are computed from this field, so their
				// change notices are raised here as well.
				OnPropertyChanged("CurrentChallenge");
				OnPropertyChanged("ChallengeLabel");
				OnPropertyChanged("ShowNavigationArrows");
			}
		}

		public bool ShowTip {
			get { return _showTip;}
			set { 
				_showTip = value;
				OnPropertyChanged("ShowTip");
			}
		}

		public bool ShowAnswerChallenge {
			get { return _showAnswerChallenge;}
			set { 
				_showAnswerChallenge = value;
				OnPropertyChanged("ShowAnswerChallenge");
			}
		}

		public bool ShowChallengeAgain {
			get { return _showChallengeAgain;}
			set { 
				_showChallengeAgain = value;
				OnPropertyChanged("ShowChallengeAgain");
			}
		}

		public string ChallengeLabel {
			get { 
				if (_currentChallenge == null)
					return string.Empty;
				
				return _currentChallenge.Challenge.ToLabel;
			}

		}

		public bool ShowNavigationArrows {
			get { return _currentChallenge != null; }
		}

		public IUser SendingUser {
			get { 
				return _sendingUser;
			}
			set { 
				_sendingUser = value;
				OnPropertyChanged("SendingUser");
			}
		}

		public ICommand NextChallengesCommand {
			get {
				// The command is built on first access and then reused; the index is changed here
				// and left for the select step to wrap.
				return _nextChallengesCommand ?? (_nextChallengesCommand = new Command(async () => {
					_challengeReceivedIndex++;
					await SelectChallengeReceivedToShowAsync ();
				}));
			}
		}

		public ICommand PreviousChallengesCommand {
			get {
				return _previousChallengesCommand ?? (_previousChallengesCommand = new Command(async () => {
					_challengeReceivedIndex--;
					await SelectChallengeReceivedToShowAsync ();
				}));
			}
		}

		public ICommand GoBackCommand {
			get {
				return _goBackCommand ?? (_goBackCommand = new Command(async () => await NavigationService.PopAsync ()));
			}
		}

		public ICommand CameraCommand {
			get {
				return _cameraCommand ?? (_cameraCommand = new Command(async () => {
					// The title joins ChooseDetailLabel with the lowercased challenge label, or
					// with Detail when the label is null, so CurrentChallenge must be non-null.
					// Cancel or any other choice matches neither branch below, and nothing
					// happens.
					var source = await ((Xamarin.Forms.Page)View).DisplayActionSheet(Resources.Strings.ChooseDetailLabel 
						+ (CurrentChallenge.Challenge.ToLabel ?? Resources.Strings.Detail).ToLowerInvariant(), 
						Resources.Strings.Cancel, null, 
						Resources.Strings.ChooseExistingPic, Resources.Strings.TakeNewPic);

					if (source == Resources.Strings.TakeNewPic) {
						await GetPictureFromCameraAsync();
						return;
					}

					if (source == Resources.Strings.ChooseExistingPic) {
						await GetPictureFromGalleryAsync();
						return;
					}
				}));
			}
		}

		public ICommand ExistingImageCommand {
			get {
				return _existingImageCommand ?? (_existingImageCommand = new Command(async () => await GetPictureFromExistingAsync()));
			}
		}

		public ICommand ChallengeAgainCommand {
			get {
				return _challengeAgainCommand ?? (_challengeAgainCommand = new Command(async () => await ChallengeAgainAsync()));
			}
		}


		private async Task GetPictureFromExistingAsync()
		{
			Cache.AddToCache<IUserChallenge> ("UserChallengeToAnswer", CurrentChallenge);

			await	NavigationService.PushAsync (new Views.SelectExistingPictureView ());
		}

		private async Task GetPictureFromCameraAsync()
		{
			try
			{
				ServiceResult<Stream> result = await PlatformServices.GetCameraAsync();

				if(!result.IsSuccess) {
					await PopupService.ShowPopupAsync(Resources.Strings.ErrorTitle, Resources.Strings.ErrorCamera, Resources.Strings.OK);
					return;
				}

				// A successful call with no stream ends here without a popup.
				if (result.Result == null)
					return;
				
				ServiceResult<Stream> rotatedResult = await PlatformServices.ResizeImageAsync (result.Result);
				if (!rotatedResult.IsSuccess) {
					await PopupService.ShowPopupAsync (Resources.Strings.ErrorTitle, Resources.Strings.ErrorGallery, Resources.Strings.OK);
					return;
				}

				// Only the resized stream is cached, not the raw camera stream, and both keys are
				// written before the cropping page opens.
				Cache.AddToCache<Stream>("UserImageStream", rotatedResult.Result);
				Cache.AddToCache<IUserChallenge> ("UserChallengeToAnswer", CurrentChallenge);

				await NavigationService.PushAsync(new Views.ImageCroppingView(Views.ViewFromType.FromChallenge));

			} catch(Exception ex) {
				// Any exception from the steps above is reported and swallowed, so the command
				// does not fault.
				Xamarin.Insights.Report(ex);
			} finally {}
		}


		private async Task GetPictureFromGalleryAsync()
		{
			try {
				ServiceResult<Stream> result = await PlatformServices.GetImageAsync();

				if (!result.IsSuccess) {
					await PopupService.ShowPopupAsync(Resources.Strings.ErrorTitle, Resources.Strings.ErrorGallery, Resources.Strings.OK);
					return;
				}

				if (result.Result == null)
					return;
				
				// From here the steps match the camera path: resize, cache under the same keys,
				// then open cropping with FromChallenge.
				ServiceResult<Stream> rotatedResult = await PlatformServices.ResizeImageAsync (result.Result);
				if (!rotatedResult.IsSuccess) {
					await PopupService.ShowPopupAsync (Resources.Strings.ErrorTitle, Resources.Strings.ErrorGallery, Resources.Strings.OK);
					return;
				}

				Cache.AddToCache<Stream>("UserImageStream", rotatedResult.Result);
				Cache.AddToCache<IUserChallenge> ("UserChallengeToAnswer", CurrentChallenge);

				await NavigationService.PushAsync(new Views.ImageCroppingView(Views.ViewFromType.FromChallenge));
			} catch(Exception ex) {
				Xamarin.Insights.Report(ex);
			} finally {}
		}


		private async Task ChallengeAgainAsync()
		{
			// Clears any pending challenge to answer and stores the sender as the user to
			// challenge before StartChallengeView opens.
			Cache.RemoveFromCache("UserChallengeToAnswer");
			Cache.AddToCache<IUser>("SelectedUserForChallenge", SendingUser);

			await NavigationService.PushAsync(new Views.StartChallengeView(true));
		}


		public async void Initialize(List<IUserChallenge> challengesReceived)
		{
			_challengesReceivedList = challengesReceived ?? new List<IUserChallenge>();
			// Starts at the first unread challenge, or else at the last one. For example, read
			// flags [true, false, false] give 1, a fully read list of 3 gives 2, and an empty list
			// gives -1.
			_challengeReceivedIndex = _challengesReceivedList.Any(d => d.IsChallengeReadByRecipient == false) ? 
				_challengesReceivedList.FindIndex (0, d => d.IsChallengeReadByRecipient == false) : 
				_challengesReceivedList.Count - 1;

			await SelectChallengeReceivedToShowAsync();
		}

		private async Task SelectChallengeReceivedToShowAsync()
		{
			// Wraps around. With Count 3, Previous from 0 gives -1, which becomes 2, and Next from
			// 2 gives 3, which becomes Math.Min(0, 2) = 0. For an empty list both checks leave -1.
			if (_challengeReceivedIndex < 0)
				_challengeReceivedIndex = _challengesReceivedList.Count - 1;
			
			if (_challengeReceivedIndex > _challengesReceivedList.Count - 1)
				_challengeReceivedIndex = Math.Min(0, _challengesReceivedList.Count - 1);

			if (_challengeReceivedIndex >= 0) {
				CurrentChallenge = _challengesReceivedList [_challengeReceivedIndex];

				if (!CurrentChallenge.IsChallengeReadByRecipient) {
					// The flag is set on the object before the update call, so it stays true
					// locally whatever the result. The reload flag, the list refresh and the
					// ChallengeViewed message happen only on success.
					CurrentChallenge.IsChallengeReadByRecipient = true;

					var result = await ParseService.UpdateChallengsAsync (CurrentChallenge);
					if (result.IsSuccess) {
						AppProperties.ShouldReloadUserChallenges = true;

						ParseService.ForceRefreshList ();

						Xamarin.Forms.MessagingCenter.Send<App> ((App)Xamarin.Forms.Application.Current, "ChallengeViewed");
					}
				}

				SendingUser = CurrentChallenge.FromUser;
			} else {
				// An empty list clears both values, so ShowChallengeState shows the tip.
				CurrentChallenge = null;
				SendingUser = null;
			}

			ShowChallengeState();
		}

		/// <summary>
		/// Exactly one panel state applies: the tip when nothing is shown, answering for
		/// unanswered challenges, challenging again for answered ones. The view shows it again
		/// when it reappears, as the challenge may have been answered meanwhile.
		/// </summary>
		internal void ShowChallengeState()
		{
			ShowTip = CurrentChallenge == null;
			ShowAnswerChallenge = (CurrentChallenge != null) && !CurrentChallenge.IsAnswered;
			// This reads ShowAnswerChallenge, so it must stay after the line above.
			ShowChallengeAgain = (CurrentChallenge != null) && (!ShowAnswerChallenge);
		}
	}
}
