/*
 * Shows and dismisses a loading indicator, and shows short toast messages.
 */
namespace Dorridex
{
    public interface IHudService
    {
        void ShowLoading(string message = "Loading");
        void DismissLoading();
        void ShowToast(string message);
    }
}
