/*
 * Pages through the answered challenges a user has sent, showing one at a time and marking each as
 * read by the sender the first time it is shown. Initialize keeps only the answered items and
 * picks a starting index. The next and previous commands shift that index. Initialize and both
 * commands then go through SelectChallengeReceivedToShowAsync, which brings the index back into
 * range, sets CurrentAnswer and SendingUser, and saves the read flag. ShowTip is true exactly when
 * there is no answer to show, and the challenge-again command hands SendingUser on through the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Models;
using Xamarin.Forms;
using Dorridex.Views;

namespace Dorridex.ViewModels
{
    public class AnswersReceivedViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds only answered challenges, and the index into it is -1 when the list is empty.
        /// </summary>
        List<IUserChallenge> _answersReceivedList;
        int _answersReceivedIndex;

        IUser _sendingUser;
        public IUser SendingUser
        {
			get { return _sendingUser; }
			set
			{
				_sendingUser = value;
				OnPropertyChanged();
			}
        }

        IUserChallenge _currentAnswer;
        public IUserChallenge CurrentAnswer
        {
            get { return _currentAnswer; }
            set
            {
                _currentAnswer = value;
                OnPropertyChanged();
            }
        }

        #region flags
        bool _showTip;

        public bool ShowTip
        {
            get
            {
                return _showTip;
            }

            set
            {
                _showTip = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region commands

        ICommand _previousAnswerCommand;
        ICommand _nextAnswerCommand;
        ICommand _challengeAgainCommand;
        ICommand _goBackCommand;
        public ICommand NextAnswerCommand
        {
            get
            {
                // The command is built on the first get and the same instance is returned
                // afterwards. Incrementing can push the index past the end, and the select method
                // brings it back.
                return _nextAnswerCommand ?? (_nextAnswerCommand = new Xamarin.Forms.Command(async () =>
				{
					_answersReceivedIndex++;

					await SelectChallengeReceivedToShowAsync();
				}));
            }
        }

        public ICommand PreviousAnswerCommand
        {
            get
            {
                return _previousAnswerCommand ?? (_previousAnswerCommand = new Xamarin.Forms.Command(async () =>
					{
						_answersReceivedIndex--;

						await SelectChallengeReceivedToShowAsync();
					}));
            }
        }

		public ICommand GoBackCommand
		{
			get
			{
				return _goBackCommand ?? (_goBackCommand = new Xamarin.Forms.Command(async () =>
				{
					await NavigationService.PopAsync();
				}));
			}
		}

		public ICommand ChallengeAgainCommand
		{
			get
			{
				return _challengeAgainCommand ?? (_challengeAgainCommand = new Xamarin.Forms.Command(async () =>
				{
                    await ChallengeAgainAsync();
				}));
			}
		}

		async Task ChallengeAgainAsync()
		{
            // Both cache writes happen before the new page is pushed, so the entries are already
            // in place when StartChallengeView is created.
            Cache.RemoveFromCache("UserChallengeToAnswer");
            Cache.AddToCache<IUser>("SelectedUserForChallenge", SendingUser);

            await NavigationService.PushAsync(new StartChallengeView(true));

            // This is called only after the push has completed, and it is given both view types.
            NavigationService.NotificationPageRemoveFromNavigationStack(typeof(ChallengeReceivedView), typeof(StartChallengeView));
        }
        #endregion

        /// <summary>
        /// Because this is async void, callers cannot await it, so the first answer may be shown
        /// after this method returns. A null list is treated as empty.
        /// </summary>
        public async void Initialize(List<IUserChallenge> challengesSent)
        {
            challengesSent = challengesSent ?? new List<IUserChallenge>();

			_answersReceivedList = challengesSent.Where(d => d.IsAnswered).ToList();
            // Starts at the first answer the sender has not read, otherwise at the last item. For
            // example, read flags [true, false, false] give index 1, three read items give 2, and
            // an empty list gives -1.
            _answersReceivedIndex =
                _answersReceivedList.Any(d => d.IsAnswerReadBySender == false) ? 
                    _answersReceivedList.FindIndex(0, d => d.IsAnswerReadBySender == false) : _answersReceivedList.Count - 1;

            await SelectChallengeReceivedToShowAsync();
        }

        async Task SelectChallengeReceivedToShowAsync()
        {
            // Paging wraps around. Going back from 0 lands on the last answer, and going forward
            // past the end returns to 0. With an empty list both branches keep the index at -1.
            if (_answersReceivedIndex < 0)
            {
                _answersReceivedIndex =
                    _answersReceivedList.Count - 1;
            }
            if (_answersReceivedIndex > _answersReceivedList.Count - 1)
            {
                _answersReceivedIndex = Math.Min(0, _answersReceivedList.Count - 1);
            }

            if (_answersReceivedIndex >= 0)
            {
                CurrentAnswer = _answersReceivedList[_answersReceivedIndex];

                if (!CurrentAnswer.IsAnswerReadBySender)
                {
                    // The flag is set on the object before the update call. The reload flag, the
                    // list refresh and the "DetailViewed" message follow only when the service
                    // reports success.
                    CurrentAnswer.IsAnswerReadBySender = true;

                    var serviceResult = await ParseService.UpdateChallengsAsync(CurrentAnswer);
                    if (serviceResult.IsSuccess)
                    {
                        AppProperties.ShouldReloadUserChallenges = true;
                        ParseService.ForceRefreshList();
                        MessagingCenter.Send<App>(App.Current, "DetailViewed");
                    }
                }

                // SendingUser is taken from the answer's ToUser.
                SendingUser = CurrentAnswer.ToUser;
            }
            else
            {
                CurrentAnswer = null;
                SendingUser = null;
            }

            ShowTip = CurrentAnswer == null;
        }
    }
}
