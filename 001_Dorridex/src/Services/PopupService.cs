using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dorridex.Services
{
    /// <summary>
    /// Shows alerts over the page that MainView sets as Page.
    /// </summary>
    public class PopupService
    {
        public static PopupService Default { get; } = new PopupService();

        public Page Page { get; set; }

        public Task ShowPopupAsync(string title, string message, string button)
        {
            return (Page ?? Application.Current.MainPage).DisplayAlert(title, message, button);
        }
    }
}
