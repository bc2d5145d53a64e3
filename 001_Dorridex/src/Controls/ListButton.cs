/*
 * A Button subclass that adds no members and has an empty constructor.
 */
using Xamarin.Forms;

namespace Dorridex.Controls
{
    public class ListButton : Button
    {
        public ListButton()
        {
        }

    }
}
