/*
 * Binds the chat user list page to its view model through the generic view base.
 */
namespace Dorridex.Views
{
	public abstract class ChatUserListViewBase : ViewBase<ViewModels.ChatUserListViewModel> {}

	public partial class ChatUserListView : ChatUserListViewBase
	{
		public ChatUserListView()
		{
			InitializeComponent();
		}
	}
}
