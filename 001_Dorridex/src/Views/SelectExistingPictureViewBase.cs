/*
 * Binds a page to a SelectExistingPictureViewModel through the shared ViewBase setup.
 */
using Dorridex.ViewModels;

namespace Dorridex.Views
{
    public abstract class SelectExistingPictureViewBase : ViewBase<SelectExistingPictureViewModel>
    {
        protected SelectExistingPictureViewBase() { }
    }
}
