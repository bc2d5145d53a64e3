/*
 * Lets the user pick one challenge from a list and send it to a chosen user, or back to someone
 * who challenged them. OnLoadData runs first: it picks the target user from the cache, sets the
 * two title lines, and marks challenges already sent to that user. It then fills Challenges
 * through SetChallengesToShow, which the Next and Previous commands also call to move between
 * pages. The send command needs both SelectedUser and SelectedChallenge; on success it sets app
 * flags, logs an analytics event and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    public class StartChallengeViewModel : ViewModelBase
    {
        private readonly List<IChallenge> _fullChallengeList;

        /// <summary>
        /// Read only as the "isChallengeAgain" analytics value when a challenge is sent.
        /// </summary>
        internal bool IsChallengeAgain { get; set; }

        /// <summary>
        /// Zero-based index of the page shown; SetChallengesToShow wraps it into
        /// 0.._numberofpages-1 after every change.
        /// </summary>
        private int _currentpage;
        private int _numberofpages;
        private int _challengesPerPage;

        private ICommand _nextChallengesCommand;
        private ICommand _previousChallengesCommand;

        private IEnumerable<IChallenge> _challenges;
        public IUser SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
        }

        public IEnumerable<IChallenge> Challenges
        {
            get { return _challenges; }
            set
            {
                _challenges = value;
                OnPropertyChanged("Challenges");
            }
        }

        public ICommand NextChallengesCommand
        {
            get
            {
                return _nextChallengesCommand ?? (_nextChallengesCommand = new Command(() =>
                {
                    _currentpage++;
                    SetChallengesToShow();
                }));
            }
        }

        public ICommand PreviousChallengesCommand
        {
            get
            {
                return _previousChallengesCommand ?? (_previousChallengesCommand = new Command(() =>
                {
                    _currentpage--;
                    SetChallengesToShow();
                }));
            }
        }

        /// <summary>
        /// Wraps the page index at both ends, then slices the full list. With 25 challenges and 10
        /// per page there are 3 pages: Next from page 2 gives 3, which wraps to 0, and Previous
        /// from 0 gives -1, which wraps to 2. Skip(20).Take(10) then yields the last 5. The result
        /// is a lazy LINQ query, so it reads the full list each time the view enumerates it.
        /// </summary>
        private void SetChallengesToShow()
        {

            if (_currentpage < 0)
            {
                _currentpage = _numberofpages - 1;
            }

            if (_currentpage >= _numberofpages)
            {
                _currentpage = 0;
            }

            Challenges = _fullChallengeList.Skip(_challengesPerPage * _currentpage).Take(_challengesPerPage);
        }

        private string _titleLabel1;
        public string TitleLabel1
        {
            get { return _titleLabel1; }
            set
            {
                _titleLabel1 = value;
                OnPropertyChanged("TitleLabel1");
            }
        }

        private string _titleLabel2;
        public string TitleLabel2
        {
            get { return _titleLabel2; }
            set
            {
                _titleLabel2 = value;
                OnPropertyChanged("TitleLabel2");
            }
        }

        private IChallenge _selectedChallenge;
        /// <summary>
        /// Clears IsSelected on the old challenge before flagging the new one, so the flag follows
        /// the selection made through this setter. Setting null just clears it.
        /// </summary>
        public IChallenge SelectedChallenge
        {
            get
            {
                return _selectedChallenge;
            }
            set
            {
                if (_selectedChallenge != null)
                {
                    _selectedChallenge.IsSelected = false;
                }
                _selectedChallenge = value;
                if (value != null)
                {
                    value.IsSelected = true;
                }
                OnPropertyChanged("SelectedChallenge");
            }
        }

        private ICommand _sendChallengeCommand;
        public ICommand SendChallengeCommand
        {
            get
            {
                return _sendChallengeCommand ?? (_sendChallengeCommand = new Command(async () => await StartChallengeAsync()));
            }
        }

        /// <summary>
        /// Shows an error popup and stops if no challenge is chosen. Otherwise the loading
        /// indicator stays up for the whole send and is dismissed before the error popup or the
        /// navigation back.
        /// </summary>
        private async Task StartChallengeAsync()
        {
            if (SelectedChallenge == null)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.NoChallengeSelected, Strings.OK);
                return;
            }

            HudService.ShowLoading(Strings.SendingChallenge);
            // Starts as a failure, so if the send lambda never assigns a success result, the error
            // popup below is shown.
            var result = ServiceResult.CreateFail("Error");
            await ServiceOperation.ExecuteAsync("SendChallenge", async () =>
            {
                result = await ParseService.StartChallengeAsync(SelectedUser, SelectedChallenge);
                if (result.IsSuccess)
                {
                    // Both flags are set only after the server reports success.
                    AppProperties.ShouldShowUserFirstChallengeSentTip = true;
                    AppProperties.ShouldReloadUserChallenges = true;
                    await Analytics.TrackEventAsync("ChallengeSent", new Dictionary<string, string>
                    {
                        { "challenge" , SelectedChallenge.ToLabel },
                        { "isChallengeAgain" , IsChallengeAgain.ToString() },
                        { "fromAge", ParseService.CurrentUser.Age.ToString() },
                        { "toAge", SelectedUser.Age.ToString() },
                        { "gender" , string.Format("{0}2{1}", ParseService.CurrentUser.Gender, SelectedUser.Gender)},
                        { "fromCity", string.Format("{0}, {1}", ParseService.CurrentUser.City ?? "", ParseService.CurrentUser.Country ?? "") },
                        { "toCity", string.Format("{0}, {1}", SelectedUser.City ?? "", SelectedUser.Country ?? "") }
                    });
                }
            });

            HudService.DismissLoading();
            if (!result.IsSuccess)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorCreatingChallenge, Strings.OK);
                return;
            }

            await NavigationService.PopAsync();
        }

        private ICommand _goBackCommand;
        private IUser _selectedUser;

        public ICommand GoBackCommand
        {
            get
            {
                return _goBackCommand ?? (_goBackCommand = new Command(async () =>
                {
                    // Clearing the selection first also resets IsSelected on the chosen challenge
                    // before the page closes.
                    SelectedChallenge = null;
                    await NavigationService.PopAsync();
                }));
            }
        }

        public StartChallengeViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadChallenges";
            _fullChallengeList = ParseService.Challenges;
        }

        protected override async Task OnLoadData()
        {
            var result = await ParseService.GetChallengeListSentByUserAsync();
            var userChallenges = result.Result;

            // A cached challenge to answer takes priority and is removed once read, so later loads
            // fall back to the user picked for a new challenge. When answering, the target is the
            // user who sent the original challenge.
            if (Cache.IsInCache("UserChallengeToAnswer"))
            {
                var userChallengeToAnswer = Cache.GetFromCache<IUserChallenge>("UserChallengeToAnswer");
                Cache.RemoveFromCache("UserChallengeToAnswer");

                SelectedUser = userChallengeToAnswer.FromUser;
                TitleLabel1 = Strings.ChallengeBackTitle1 + ", ";
                // Uses "Him" only for GenderType.Man; any other gender gets "Her".
                TitleLabel2 = string.Format(Strings.ChallengeBackTitle2,
                        SelectedUser.Gender == GenderType.Man ? Strings.Him : Strings.Her);
            }
            else
            {
                SelectedUser = Cache.GetFromCache<IUser>("SelectedUserForChallenge");
                TitleLabel1 = Strings.StartChallengeTitle1;
                TitleLabel2 = string.Format(Strings.startChallengeTitle2,
                        SelectedUser.Gender == GenderType.Man ? Strings.Him : Strings.Her);
            }

            // SelectedUser must already be set here because the check compares its Id. A challenge
            // is marked when any sent entry targets this user with this challenge Id; entries with
            // a null ToUser or Challenge never match.
            foreach (var challenge in _fullChallengeList)
            {
                challenge.IsAlreadyAsked = userChallenges.Any(d =>
                    d.ToUser != null &&
                    d.Challenge != null &&
                    d.ToUser.Id == SelectedUser.Id &&
                    d.Challenge.Id == challenge.Id);
            }

            _challengesPerPage = 99999;
            var density = DataCacheService.Default.GetFromCache<double>("ScreenDensity");
            DataCacheService.Default.GetFromCache<int>("ScreenHeight");
            // With 99999 per page, any list of up to 99999 challenges makes one page. For example,
            // 25 gives Ceiling(25 / 99999) = 1, and an empty list gives 0 pages and an empty
            // Challenges.
            _numberofpages = (int)Math.Ceiling((double)_fullChallengeList.Count / (double)_challengesPerPage);

            // Runs last because it needs both _challengesPerPage and _numberofpages set above.
            SetChallengesToShow();
        }
    }
}
