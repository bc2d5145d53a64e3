/*
 * Base for pages that each create their own view model, use it as binding context and hide the
 * navigation bar and back button. On every appearance, LoadDataAsync is awaited after the base
 * handling.
 */
using Dorridex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dorridex.Views
{
    public abstract class ViewBase<T> : ContentPage where T : ViewModelBase, new()
    {
        readonly T _viewModel;
        public T ViewModel { get { return _viewModel; } }

        protected ViewBase()
        {
            // The new() constraint lets this base build the view model itself, so it already
            // exists when derived constructors use ViewModel.
            _viewModel = new T();
            this.BindingContext = _viewModel;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadDataAsync();
        }
    }
}
