using System.Linq;
using System.Threading.Tasks;
using Dorridex.Resources;
using Dorridex.ViewModels;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorridex.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// One active ChatEnabledUser row is inserted each way. The list test later expects exactly
        /// one row whose user is me.
        /// </summary>
        static async Task<(string bob, string me)> ChatWithBobAsync()
        {
            var bob = await Phone.CreateUserAsync("Bob", "London", "Greater London", "United Kingdom");
            var me = await Phone.StartSignedInAsync();
            await Phone.InsertAsync("ChatEnabledUser", new JObject { ["user"] = Phone.Pointer("_User", me), ["userEnabled"] = Phone.Pointer("_User", bob), ["isActive"] = true });
            await Phone.InsertAsync("ChatEnabledUser", new JObject { ["user"] = Phone.Pointer("_User", bob), ["userEnabled"] = Phone.Pointer("_User", me), ["isActive"] = true });
            return (bob, me);
        }

        /// <summary>
        /// The lists are loaded again, as when the app comes back to the foreground.
        /// </summary>
        static Task RefreshAsync()
        {
            return Phone.OnMain(() => AppServices.Parse.ForceRefreshList());
        }

        /// <summary>
        /// Messages start unread, so each one from Bob counts toward the unread marks. Returns the
        /// new row's id.
        /// </summary>
        static Task<string> MessageAsync(string from, string to, string text)
        {
            return Phone.InsertAsync("ChatMessage", new JObject { ["from"] = Phone.Pointer("_User", from), ["to"] = Phone.Pointer("_User", to), ["message"] = text, ["isRead"] = false });
        }

        static async Task<ChatUserListViewModel> OpenChatTabAsync()
        {
            await Phone.OnMain(() => Phone.MainView.SelectChatPage());
            await Phone.WaitForScreen<ChatUserListView>();
            return Phone.Model<ChatUserListViewModel>();
        }

        [Fact]
        public async Task TheChatListMarksNewMessagesOpensAChatAndRemovesAUser()
        {
            var (bob, me) = await ChatWithBobAsync();
            await MessageAsync(bob, me, "hi");
            await RefreshAsync();

            var list = await OpenChatTabAsync();
            await RefreshAsync();
            await Phone.OnMain(() => list.LoadDataAsync());
            // One unread message from Bob gives a count of one and marks his row.
            Assert.Equal(1, list.UnreadCount);
            var bobRow = Assert.Single(list.ChatUsers);
            Assert.Equal(bob, bobRow.UserEnabled.Id);
            Assert.True(bobRow.NewMessageToRead);

            await Phone.OnMain(() => list.SelectedChatUser = bobRow);
            var chat = await Phone.WaitForScreen<ChatView>();
            Assert.Equal(bob, chat.ViewModel.UserId);
            // Opening the chat clears the mark on the row at once.
            Assert.False(bobRow.NewMessageToRead);
            await MessageAsync(bob, me, "still there?");
            // A new-message push while this chat is open reloads it. The message is read here, so
            // the row is still unmarked after going back.
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"notificationtype\":\"3\",\"from\":\"" + bob + "\"}"));
            await Phone.WaitFor(() => chat.ViewModel.Messages.Any(m => m.Message == "still there?"));
            await Phone.SettleAsync();
            await Phone.Tap("GoBackCommand");
            await Phone.WaitForScreen<ChatUserListView>();
            Assert.False(list.ChatUsers.Single().NewMessageToRead);
            // The same push on the list screen marks the row again, with no new message stored.
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"notificationtype\":\"3\",\"from\":\"" + bob + "\"}"));
            await Phone.WaitFor(() => list.ChatUsers.Single().NewMessageToRead);

            await Phone.OnMain(() => list.RemoveCommand.Execute(bobRow));
            await Phone.WaitFor(() => list.ChatUsers.Count == 0);
            var rows = await Phone.Rows("ChatEnabledUser", new JObject { ["user"] = Phone.Pointer("_User", me) });
            // Removing keeps my row and only sets isActive to false.
            Assert.False((bool)Assert.Single(rows)["isActive"]);
        }

        [Fact]
        public async Task AChatShowsBothSidesSendsAndReloadsOnANewMessagePush()
        {
            var (bob, me) = await ChatWithBobAsync();
            await MessageAsync(me, bob, "hello");
            var fromBob = await MessageAsync(bob, me, "hi");
            await Phone.SendChallengeAsync(me, bob, answered: true);
            await RefreshAsync();

            var list = await OpenChatTabAsync();
            await Phone.WaitFor(() => list.ChatUsers?.Count == 1);
            await Phone.OnMain(() => list.SelectedChatUser = list.ChatUsers[0]);
            var chat = await Phone.WaitForScreen<ChatView>();
            await Phone.WaitFor(() => chat.ViewModel.Messages.Count == 2);
            // Messages from both sides appear in the order they were sent, with mine flagged as
            // sent by me.
            Assert.Equal(new[] { "hello", "hi" }, chat.ViewModel.Messages.Select(m => m.Message));
            Assert.True(chat.ViewModel.Messages[0].IsSentByCurrentUser);
            Assert.Single(chat.ViewModel.UserImages);
            // Opening the chat marks Bob's message read on the server.
            await Phone.WaitForRow("ChatMessage", fromBob, r => (bool)r["isRead"]);

            // An empty message is not sent. After both calls there are three messages and two rows
            // from me.
            await Phone.OnMain(() => chat.ViewModel.NewMessageCommand.Execute(""));
            await Phone.OnMain(() => chat.ViewModel.NewMessageCommand.Execute("how are you"));
            await Phone.WaitFor(() => chat.ViewModel.Messages.Count == 3);
            var sent = await Phone.Rows("ChatMessage", new JObject { ["from"] = Phone.Pointer("_User", me) });
            Assert.Equal(2, sent.Count);
            Assert.Contains(sent, r => (string)r["message"] == "how are you" && (bool)r["isRead"] == false);

            await MessageAsync(bob, me, "fine");
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"notificationtype\":\"3\",\"from\":\"" + bob + "\"}"));
            // The push appends Bob's reply as the fourth message.
            await Phone.WaitFor(() => chat.ViewModel.Messages.Count == 4 && chat.ViewModel.Messages.Last().Message == "fine");

            // Signed out, the newer messages can't be fetched: the chat says so.
            await Phone.SettleAsync();
            var mark = Phone.LogLength;
            await Phone.OnMain(() => Parse.ParseUser.LogOut());
            await Phone.OnMain(() => Parse.ParsePush.DeliverPush("{\"notificationtype\":\"3\",\"from\":\"" + bob + "\"}"));
            await Phone.WaitForLog(mark, "[alert] " + Strings.ErrorTitle + " | " + Strings.ErrorLoadingMessages);
            // A failed reload leaves the shown messages as they were.
            Assert.Equal(4, chat.ViewModel.Messages.Count);
        }
    }
}
