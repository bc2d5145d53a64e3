using System;
using Dorridex.Resources;
using Xamarin.Forms;

namespace Dorridex.Controls
{
    /// <summary>
    /// Shows a tip over the current page; with an action, accepting the tip runs it.
    /// </summary>
    public static class Tip
    {
        public static void ShowTip(string text)
        {
            ShowTip(text, null);
        }

        public static async void ShowTip(string text, Action action)
        {
            var page = Application.Current.MainPage;
            if (action == null)
            {
                await page.DisplayAlert("Dorridex", text, Strings.OK);
            }
            else if (await page.DisplayAlert("Dorridex", text, Strings.OK, Strings.Cancel))
            {
                action();
            }
        }
    }
}
