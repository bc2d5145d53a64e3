/*
 * Chat page code-behind that hands itself to its view model and listens for app-wide
 * notifications, loading new messages only when this page is visible. ScrollToBottom jumps the
 * list to its last message and does nothing when there are none.
 */
using System.Linq;
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex.Views
{
	public abstract class ChatViewBase : ViewBase<ViewModels.ChatViewModel> {}

	public partial class ChatView : ChatViewBase
	{
		private readonly IAppStatus appStatus = DependencyService.Get<IAppStatus>();

		public ChatView()
		{
			InitializeComponent();

			ViewModel.View = this;

			MessagingCenter.Subscribe<App, NotificationReceivedEventArgs>(this, "NotificationReceived", async (s, e) =>
			{
				//The Parse SDK seems to switch threads very often causing "NSInternalInconsistencyException" exceptions, so I need to to BeginInvokeOnMainThread here
				Device.BeginInvokeOnMainThread(async () =>
				{
					// The flag is set for every notification, before the visibility and sender
					// checks run.
					AppProperties.ShouldReloadChatMessages = true;

					var page = Navigation.NavigationStack.LastOrDefault();
					// Messages load only when this page is the top of the navigation stack and the
					// app is in the foreground; otherwise only the flag records the notification.
					if (appStatus.IsInForeground && page == this)
					{
						if (e.NotificationType == NotificationType.NewMessage
							&& e.FromUser == ViewModel.UserId)
							await ViewModel.LoadNewMessagesAsync();
					}
				});
			});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Pins the stack's requested height to the page's current height each time the page
			// appears.
			this.stack.HeightRequest = this.Height;
		}

		public void ScrollToBottom()
		{
			if (ViewModel.Messages != null
				&& ViewModel.Messages.Any())
				this.MessageListView.ScrollTo(ViewModel.Messages.Last(), ScrollToPosition.Start, true);
		}
	}
}
