/*
 * Binds a page to a ProfileViewModel through the shared ViewBase setup.
 */
using Dorridex.ViewModels;

namespace Dorridex.Views
{
    public abstract class ProfileViewBase : ViewBase<ProfileViewModel>
    {
        protected ProfileViewBase() { }
    }
}
