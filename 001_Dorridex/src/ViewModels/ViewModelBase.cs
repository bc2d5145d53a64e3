/*
 * Gives every view model change notification and a data-load hook. A subclass sets
 * LoadDataOnAppearing and LoadDataOperationId and overrides OnLoadData, and LoadDataAsync then
 * runs that override through ServiceOperation under the id. The service properties resolve on each
 * read from the DependencyService, the shared Default instances or Application.Current, so none is
 * stored here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, the data load that ViewBase starts on each
    /// appearance, and the services the view models use.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Through CallerMemberName, a call with no argument from a property setter raises that
        /// property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When set, LoadDataAsync runs OnLoadData under LoadDataOperationId.
        /// </summary>
        public bool LoadDataOnAppearing { get; set; }

        public string LoadDataOperationId { get; set; }

        protected virtual Task OnLoadData()
        {
            return Task.CompletedTask;
        }

        public async Task LoadDataAsync()
        {
            // Without the flag this does nothing, so a subclass that only overrides OnLoadData
            // never loads.
            if (LoadDataOnAppearing)
            {
                await ServiceOperation.ExecuteAsync(LoadDataOperationId, OnLoadData);
            }
        }

        public IParseService ParseService
        {
            get { return AppServices.Parse; }
        }

        public IPlatformServices PlatformServices
        {
            get { return AppServices.Platform; }
        }

        public IHudService HudService
        {
            get { return DependencyService.Get<IHudService>(); }
        }

        public IAnalytics Analytics
        {
            get { return DependencyService.Get<IAnalytics>(); }
        }

        public PopupService PopupService
        {
            get { return PopupService.Default; }
        }

        public INavigationService NavigationService
        {
            // Casts the main page, so MainPage must implement INavigationService or this throws
            // InvalidCastException.
            get { return (INavigationService)Application.Current.MainPage; }
        }

        public DataCacheService Cache
        {
            get { return DataCacheService.Default; }
        }

        public ResourceDictionary ApplicationResource
        {
            get { return Application.Current.Resources; }
        }
    }
}
