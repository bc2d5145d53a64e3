/*
 * Keeps the notification tab's unread counts current. It reloads them through the base
 * LoadDataAsync each time the page appears, and also whenever App sends one of several
 * MessagingCenter messages. When nobody is signed in, both counts are zeroed and no server query
 * runs. The two commands each fetch a challenge list inside a named ServiceOperation and push the
 * matching list page with it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// The challenge tab's root: unread counts of the challenges received and of the answers to
    /// mine, and the way to each list.
    /// </summary>
    public class NotificationViewModel : ViewModelBase
    {
        private int _unreadChallenges;
        private int _unreadAnswers;
        private bool _isLogged;
        private ICommand _challengesReceivedCommand;
        private ICommand _answersReceivedCommand;

        public NotificationViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadNotifications";

            // Each of these App messages reruns LoadDataAsync, which only loads because
            // LoadDataOnAppearing was set to true just above.
            foreach (var message in new[] { "ChallengeViewed", "DetailViewed", "AppResumed", "UserLoggedIn", "UserLoggedOut" })
                MessagingCenter.Subscribe<App>(this, message, async _ => await LoadDataAsync());
            // The notification's arguments are ignored; any received notification just reloads the
            // counts.
            MessagingCenter.Subscribe<App, NotificationReceivedEventArgs>(this, "NotificationReceived", async (s, e) => await LoadDataAsync());
        }

        public int UnreadChallenges
        {
            get { return _unreadChallenges; }
            set
            {
                _unreadChallenges = value;
                OnPropertyChanged("UnreadChallenges");
            }
        }

        public int UnreadAnswers
        {
            get { return _unreadAnswers; }
            set
            {
                _unreadAnswers = value;
                OnPropertyChanged("UnreadAnswers");
            }
        }

        public bool IsLogged
        {
            get { return _isLogged; }
            set
            {
                _isLogged = value;
                OnPropertyChanged("IsLogged");
                // ShowTip is derived from _isLogged, so its change must be raised here too, or
                // bindings to it would keep the old value.
                OnPropertyChanged("ShowTip");
            }
        }

        /// <summary>
        /// A guest gets the create-your-profile tip instead of the lists.
        /// </summary>
        public bool ShowTip
        {
            get { return !_isLogged; }
        }

        public ICommand ChallengesReceivedCommand
        {
            get
            {
                // Built on first read and reused afterwards; the fetched list is handed straight
                // to the new page's constructor.
                return _challengesReceivedCommand ?? (_challengesReceivedCommand = new Command(async () =>
                    await ServiceOperation.ExecuteAsync("LoadChallengesReceived", async () =>
                    {
                        var result = await ParseService.GetChallengeListSentToUserAsync();
                        await NavigationService.PushAsync(new ChallengeReceivedView(result.Result));
                    })));
            }
        }

        public ICommand AnswersReceivedCommand
        {
            get
            {
                return _answersReceivedCommand ?? (_answersReceivedCommand = new Command(async () =>
                    await ServiceOperation.ExecuteAsync("LoadAnswersReceived", async () =>
                    {
                        var result = await ParseService.GetChallengeListSentByUserAsync();
                        await NavigationService.PushAsync(new AnswersReceivedView(result.Result));
                    })));
            }
        }

        /// <summary>
        /// The sign-in state is read first, so a guest gets zero counts and returns before any
        /// count request.
        /// </summary>
        protected override async Task OnLoadData()
        {
            IsLogged = ParseService.IsLogged;
            if (!IsLogged)
            {
                UnreadChallenges = 0;
                UnreadAnswers = 0;
                return;
            }

            // The two counts are awaited in turn, so the answer count is only requested after the
            // challenge count arrives.
            UnreadChallenges = (await ParseService.CountUnreadChallengesAsync()).Result;
            UnreadAnswers = (await ParseService.CountUnreadDetailsAsync()).Result;
        }
    }
}
