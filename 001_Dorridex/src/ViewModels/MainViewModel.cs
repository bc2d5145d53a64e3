/*
 * A view model that adds no state or behavior beyond ViewModelBase.
 */
using Xamarin.Forms;
using Dorridex.Resources;

namespace Dorridex.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Empty body; only the base class's parameterless constructor runs.
        /// </summary>
        public MainViewModel()
        {
        }
    }
}
