// Stands in for FreshMvvm's PageModelCoreMethods: one page model's navigation (through the
// navigation container it lives in, found in FreshIOC by name) and its alerts (through its page).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _currentPage;
        private readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, accept, cancel);
        }

        public async Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            pageModel.PreviousPageModel = _currentPageModel;
            pageModel.CurrentNavigationServiceName = _currentPageModel.CurrentNavigationServiceName;
            var page = FreshPageModelResolver.ResolvePageModel(data, pageModel);

            // Unlike FreshMvvm, which resolves the navigation container by name and throws when
            // none is registered, this stub falls back to the current page's own navigation when
            // no container is found.
            var navigation = NavigationService();
            if (navigation != null)
            {
                await navigation.PushPage(page, pageModel, modal, animate);
            }
            else if (modal)
            {
                await FreshNavigation.PushModal(_currentPage, FreshNavigationContainer.CreateModalContainer(page), animate);
            }
            else
            {
                await _currentPage.Navigation.PushAsync(page, animate);
            }
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            var navigation = NavigationService();
            if (navigation != null)
            {
                return navigation.PopPage(modal, animate);
            }

            return modal ? FreshNavigation.PopModal(_currentPage, animate) : _currentPage.Navigation.PopAsync(animate);
        }

        public Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            if (data != null && _currentPageModel.PreviousPageModel != null)
            {
                _currentPageModel.PreviousPageModel.ReverseInit(data);
            }

            return PopPageModel(modal, animate);
        }

        public Task PopToRoot(bool animate = true)
        {
            var navigation = NavigationService();
            return navigation != null ? navigation.PopToRoot(animate) : _currentPage.Navigation.PopToRootAsync(animate);
        }

        public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel basePageModel = null, bool animate = true)
        {
            var page = newNavigationService as Page;
            if (page == null)
            {
                throw new ArgumentException("The navigation service must be a page.", nameof(newNavigationService));
            }

            if (basePageModel != null)
            {
                basePageModel.PreviousPageModel = _currentPageModel;
            }

            return FreshNavigation.PushModal(_currentPage, page, animate);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            var navigation = FreshIOC.Container.Resolve<IFreshNavigationService>(navigationServiceName);
            var page = navigation as Page;
            if (page == null)
            {
                throw new InvalidOperationException($"The navigation service {navigationServiceName} is not a page.");
            }

            FreshNavigation.SwitchMainPage(page);
        }

        /// <summary>
        /// The navigation container this page model lives in, or null while it is not yet in one.
        /// </summary>
        private IFreshNavigationService NavigationService()
        {
            var name = _currentPageModel.CurrentNavigationServiceName;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                return FreshIOC.Container.Resolve<IFreshNavigationService>(name);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
