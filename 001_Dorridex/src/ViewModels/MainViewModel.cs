using PicturePuzzle.CommandHandling;
using Dorridex.Constants;
using Dorridex.DependencyServices;
using Dorridex.Events;
using Dorridex.Models.Result;
using Dorridex.Utitlies;
using Xamarin.Forms;
using Xamarin.Insights;
using Dorridex.Resources;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// Main screen view model; adds nothing to ViewModelBase yet, so all behaviour comes from the
    /// base.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
