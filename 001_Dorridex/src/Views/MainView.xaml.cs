/*
 * Hosts the app's tabbed main screen and offers it to the rest of the app as both a navigation
 * service and an INavigation. Generic navigation calls are forwarded to whichever tab is selected,
 * while the selection methods and notification-stack helpers act on fixed child pages. On
 * construction it registers itself as the popup host, listens for a logout message that resets
 * three tabs, and swaps in the profile view when the parse service reports a logged-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorridex.Services;
using Xamarin.Forms;

namespace Dorridex.Views
{
    public partial class MainView : TabbedPage, INavigationService, INavigation
    {
        public MainView()
        {
            InitializeComponent();

            // The handler runs LogOutTransition on the main thread, since page navigation must
            // happen on the UI thread.
            MessagingCenter.Subscribe<App>(this, "UserLoggedOut", async _ => Device.BeginInvokeOnMainThread(LogOutTransition));

            PopupService.Default.Page = this;

            var parseService = DependencyService.Get<IParseService>();

            if (parseService.IsLogged)
            {
                // The new ProfileView is pushed before the old root is removed, so the profile
                // tab's stack is never left empty; the push is not awaited before RemovePage runs.
                var oldPage = ProfileNavigationPage.CurrentPage;
                ProfileNavigationPage.Navigation.PushAsync(new ProfileView());
                ProfileNavigationPage.Navigation.RemovePage(oldPage);
            }
        }

        #region Pages

        /// <summary>
        /// These index lookups depend on the tab order in the XAML: match, challenge, chat,
        /// profile.
        /// </summary>
        public Page MatchPage => Children[0];

        public Page ChallengePage => Children[1];

        public Page ChatPage => Children[2];

        public Page ProfilePage => Children[3];

        #endregion

        #region INavigationMainPage implementation

        public void SelectMatchPage()
        {
            SelectedItem = MatchPage;
        }

        public void SelectNotificationPage()
        {
            SelectedItem = ChallengePage;
        }

        public void SelectChatPage()
        {
            SelectedItem = ChatPage;
        }

        public void SelectProfilePage()
        {
            SelectedItem = ProfilePage;
        }

        public async Task PopNotificationPageNavigationToRootAsync()
        {
            await NotificationNavigationPage.Navigation.PopToRootAsync();
        }

        #endregion

        #region  INavigation implementation

        /// <summary>
        /// Every INavigation member below acts on the selected tab's own navigation, so the result
        /// depends on which tab is current.
        /// </summary>
        public void RemovePage(Page page)
        {
            CurrentPage.Navigation.RemovePage(page);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            CurrentPage.Navigation.InsertPageBefore(page, before);
        }

        public async Task PushAsync(Page page)
        {
            await CurrentPage.Navigation.PushAsync(page);
        }

        public async Task<Page> PopAsync()
        {
            return await CurrentPage.Navigation.PopAsync();
        }

        public async Task PopToRootAsync()
        {
            await CurrentPage.Navigation.PopToRootAsync();
        }

        public async Task PushModalAsync(Page page)
        {
            await CurrentPage.Navigation.PushModalAsync(page);
        }

        public async Task<Page> PopModalAsync()
        {
            return await CurrentPage.Navigation.PopModalAsync();
        }

        public async Task PushAsync(Page page, bool animated)
        {
            await CurrentPage.Navigation.PushAsync(page, animated);
        }

        public async Task<Page> PopAsync(bool animated)
        {
            return await CurrentPage.Navigation.PopAsync(animated);
        }

        public async Task PopToRootAsync(bool animated)
        {
            await CurrentPage.Navigation.PopToRootAsync(animated);
        }

        public async Task PushModalAsync(Page page, bool animated)
        {
            await CurrentPage.Navigation.PushModalAsync(page, animated);
        }

        public async Task<Page> PopModalAsync(bool animated)
        {
            return await CurrentPage.Navigation.PopModalAsync(animated);
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get { return CurrentPage.Navigation.NavigationStack; }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return CurrentPage.Navigation.ModalStack; }
        }

        public void NotificationPageRemoveFromNavigationStack(Type firstpagetokeep, Type lastpagetokeep)
        {
            var pages = from d in NotificationNavigationPage.Navigation.NavigationStack
                        select d;

            var v = from d in pages
                    select d;

            // Removes the pages strictly between the first page of type firstpagetokeep and the
            // next page of type lastpagetokeep. For stack [A,B,C,D,E] with first B and last E:
            // TakeWhile counts 1, plus 1 gives 2, Skip leaves [C,D,E], TakeWhile keeps [C,D], and
            // those two are removed. ToList copies them first so the stack is not changed while it
            // is being read. If firstpagetokeep is absent, everything is skipped and nothing is
            // removed.
            foreach (
                var page in
                v.Skip(pages.TakeWhile(d => d.GetType() != firstpagetokeep).Count() + 1)
                 .TakeWhile(d => d.GetType() != lastpagetokeep)
                 .ToList())
            {
                NotificationNavigationPage.Navigation.RemovePage(page);
            }
        }

        #endregion

        private async void LogOutTransition()
        {
            // Pops the first three tabs to their roots without animation; the profile tab is left
            // as it is.
            await MatchPage.Navigation.PopToRootAsync(false);
            await ChallengePage.Navigation.PopToRootAsync(false);
            await ChatPage.Navigation.PopToRootAsync(false);
        }
    }
}
