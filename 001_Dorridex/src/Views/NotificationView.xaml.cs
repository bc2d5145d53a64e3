/*
 * Binds the notification page to NotificationViewModel through the generic view base.
 */
namespace Dorridex.Views
{
	public abstract class NotificationViewBase : ViewBase<ViewModels.NotificationViewModel> {}

	public partial class NotificationView : NotificationViewBase
	{
		public NotificationView()
		{
			InitializeComponent();
		}
	}
}
