/*
 * Backs a chat screen with one user taken from the cache under "ChatUser". The constructor
 * dereferences that user at once to fill UserId and UserInfo. OnLoadData does the full load of
 * messages and the user's answer images. LoadNewMessagesAsync appends later messages to the same
 * Messages collection. Both paths mark the messages read, persist that, scroll the view and
 * broadcast "ChatMessageViewed". View must be assigned before either path runs, because both call
 * ScrollToBottom on it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Services;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    public class ChatViewModel : ViewModelBase
    {
        #region Fields

        private readonly IUser _user;
        private ICommand _newMessageCommand;
        private ICommand _goBackCommand;
        private List<IUserImage> _userImages;

        #endregion

        #region Properties

        public ChatView View { get; set; }
        public ObservableCollection<IChatMessage> Messages { get; set; }
        public string UserId { get; set; }
        public string UserInfo { get; set; }
        public List<IUserImage> UserImages
        {
            get { return _userImages; }

            set
            {
                _userImages = value;
                OnPropertyChanged("UserImages");
            }
        }

        #endregion

        #region Commands

        public ICommand NewMessageCommand
        {
            // Built lazily once and reused; the command parameter goes straight to
            // SendNewMessageAsync, which ignores anything that is not a non-empty string.
            get { return _newMessageCommand ?? (_newMessageCommand = new Command(async s => { await SendNewMessageAsync(s); })); }
        }

        public ICommand GoBackCommand
        {
            get { return _goBackCommand ?? (_goBackCommand = new Command(async () => { await NavigationService.PopAsync(); })); }
        }

        #endregion

        #region Methods

        public ChatViewModel()
        {
            LoadDataOnAppearing = true;
            LoadDataOperationId = "LoadChatMessages";

            Messages = new ObservableCollection<IChatMessage>();

            _user = Cache.GetFromCache<IUser>("ChatUser");

            UserId = _user.Id;
            UserInfo = string.Format("{0}, {1}", _user.FirstName, _user.Age);
        }

        protected override async Task OnLoadData()
        {
            // Skips the fetch when messages are already shown and no reload was requested; for
            // example, returning to a page holding 10 messages with the flag false changes
            // nothing.
            if (Messages != null && Messages.Any() && !AppProperties.ShouldReloadChatMessages)
                return;

            var messagesResult = await ParseService.GetNewChatMessagesAsync(_user, false);
            var userImagesResult = await ParseService.GetUserAnswerImages(_user);

            // A message failure aborts the whole load, but an image failure only shows a popup and
            // continues, so UserImages is still assigned from that failed result.
            if (!messagesResult.IsSuccess)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorLoadingMessages, Strings.OK);
                return;
            }

            if (!userImagesResult.IsSuccess)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorLoadingChatUserImages, Strings.OK);
            }

            // Clearing only under the reload flag avoids duplicates, since without the flag this
            // point is reached only when the collection was empty.
            if (AppProperties.ShouldReloadChatMessages)
                Messages.Clear();

            foreach (var message in messagesResult.Result)
            {
                if (!message.IsRead)
                    message.IsRead = true;

                Messages.Add(message);
            }

            UserImages = userImagesResult.Result;
            View.ScrollToBottom();

            // Read flags are set locally first and saved after the messages are displayed.
            await AppServices.Parse.SaveReadChatMessageAsync(messagesResult.Result);

            MessagingCenter.Send(App.Current, "ChatMessageViewed");
            // Reset only on full success, so an early return after a message failure leaves the
            // reload pending.
            AppProperties.ShouldReloadChatMessages = false;
        }

        internal async Task LoadNewMessagesAsync()
        {
            // Unlike OnLoadData, this passes true and appends to the existing messages without
            // clearing them.
            var messagesResult = await ParseService.GetNewChatMessagesAsync(_user, true);

            if (!messagesResult.IsSuccess)
            {
                await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorLoadingMessages, Strings.OK);
                return;
            }

            foreach (var message in messagesResult.Result)
            {
                if (!message.IsRead)
                    message.IsRead = true;

                Messages.Add(message);
            }

            View.ScrollToBottom();

            await AppServices.Parse.SaveReadChatMessageAsync(messagesResult.Result);

            MessagingCenter.Send(App.Current, "ChatMessageViewed");
        }

        private async Task SendNewMessageAsync(object o)
        {
            // Rejects non-strings, null and empty text; whitespace-only text still passes.
            if (!(o is string) || string.IsNullOrEmpty((string)o))
                return;

            // The returned message is appended only on success, taken from the service result
            // rather than built from the raw text.
            await ServiceOperation.ExecuteAsync("SendChatMessage", async () =>
            {
                var messageResult = await ParseService.SendChatMessageAsync(_user, o.ToString());

                if (!messageResult.IsSuccess)
                {
                    await PopupService.ShowPopupAsync(Strings.ErrorTitle, Strings.ErrorSendingMessage, Strings.OK);
                    return;
                }

                Messages.Add(messageResult.Result);
                View.ScrollToBottom();
            }, "Loading", false);
        }

        #endregion
    }
}
