using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Models;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// The chat tab's root: the users I may chat with, marked while they have sent messages I have
    /// not read, and the unread count.
    /// </summary>
    public class ChatUserListViewModel : ViewModelBase
    {
        private List<IChatEnabledUser> _chatUsers;
        private IChatEnabledUser _selectedChatUser;
        private int _unreadCount;
        private ICommand _removeCommand;

        public ChatUserListViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadChatUsers";

            // Each of these app messages reloads the list and the unread count.
            foreach (var message in new[] { "ChatMessageViewed", "AppResumed", "UserLoggedIn", "UserLoggedOut" })
                MessagingCenter.Subscribe<App>(this, message, async _ => await LoadDataAsync());
            MessagingCenter.Subscribe<App, NotificationReceivedEventArgs>(this, "NotificationReceived", async (s, e) =>
            {
                await LoadDataAsync();
                // The service keeps its rows on a new message, so the sender's row is marked here,
                // or left unmarked when the sender's chat is on screen and reads it (ChatView's own test).
                var chat = NavigationService.NavigationStack.LastOrDefault() as ChatView;
                var read = chat != null && chat.ViewModel.UserId == e.FromUser && DependencyService.Get<IAppStatus>().IsInForeground;
                // Only a new-message notification marks rows; other types only reload.
                if (e.NotificationType == NotificationType.NewMessage)
                    foreach (var chatUser in (ChatUsers ?? new List<IChatEnabledUser>()).Where(u => u.UserEnabled.Id == e.FromUser))
                        chatUser.NewMessageToRead = !read;
            });
        }

        public List<IChatEnabledUser> ChatUsers
        {
            get { return _chatUsers; }
            set
            {
                _chatUsers = value;
                OnPropertyChanged("ChatUsers");
            }
        }

        public int UnreadCount
        {
            get { return _unreadCount; }
            set
            {
                _unreadCount = value;
                OnPropertyChanged("UnreadCount");
            }
        }

        public IChatEnabledUser SelectedChatUser
        {
            get { return _selectedChatUser; }
            set
            {
                // The same value is ignored, so a repeated selection does not open the chat twice.
                if (_selectedChatUser == value)
                    return;
                _selectedChatUser = value;
                OnPropertyChanged("SelectedChatUser");
                if (value != null)
                    OpenChat(value);
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                // Created once and reused; after the user is disabled the list and count are
                // reloaded.
                return _removeCommand ?? (_removeCommand = new Command(async chatUser =>
                    await ServiceOperation.ExecuteAsync("RemoveChatUser", async () =>
                    {
                        await ParseService.DisableChatUserAsync((IChatEnabledUser)chatUser);
                        await OnLoadData();
                    })));
            }
        }

        async void OpenChat(IChatEnabledUser chatUser)
        {
            // Opening the chat reads its messages.
            chatUser.NewMessageToRead = false;
            // The user goes to the chat page through the cache under "ChatUser", set before the
            // page is pushed.
            Cache.AddToCache("ChatUser", chatUser.UserEnabled);
            await NavigationService.PushAsync(new ChatView());
            // Clearing the selection lets the same user be tapped again; the setter skips OpenChat
            // for null.
            SelectedChatUser = null;
        }

        protected override async Task OnLoadData()
        {
            // A guest gets an empty list and a zero count, with no service call.
            if (!ParseService.IsLogged)
            {
                ChatUsers = new List<IChatEnabledUser>();
                UnreadCount = 0;
                return;
            }

            ChatUsers = new List<IChatEnabledUser>((await ParseService.GetChatEnabledUsersAsync()).Result);
            UnreadCount = (await ParseService.CountUnreadChatMessagesAsync()).Result;
        }
    }
}
