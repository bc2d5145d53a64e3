/*
 * Code-behind of the picture list page; the constructor only loads its markup.
 */
namespace Dorridex.Views
{
	public partial class SelectExistingPictureView : SelectExistingPictureViewBase
	{
		public SelectExistingPictureView()
		{
			InitializeComponent();
		}
	}
}
