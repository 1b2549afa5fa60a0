// Stands in for FreshMvvm's FreshNavigationContainer: a NavigationPage around a page model's page
// that registers itself in FreshIOC under its name (the newest container of a name wins) and that
// the page models inside it push onto and pop from.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage, IFreshNavigationService
    {
        private bool _isModalContainer;

        public FreshNavigationContainer(Page page)
            : this(page, FreshNavigation.DefaultNavigationServiceName)
        {
        }

        public FreshNavigationContainer(Page page, string navigationPageName)
            : base(page)
        {
            var pageModel = page.GetModel();
            if (pageModel != null)
            {
                pageModel.CurrentNavigationServiceName = navigationPageName;
            }

            NavigationServiceName = navigationPageName;
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationPageName);
        }

        public string NavigationServiceName { get; private set; }

        public virtual Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true)
        {
            return modal ? FreshNavigation.PushModal(this, CreateContainerPage(page), animate) : PushAsync(page, animate);
        }

        public virtual Task PopPage(bool modal = false, bool animate = true)
        {
            return modal ? FreshNavigation.PopModal(this, animate) : PopAsync(animate);
        }

        public virtual Task PopToRoot(bool animate = true)
        {
            return PopToRootAsync(animate);
        }

        /// <summary>
        /// The navigation container a modal page is shown in, so that its page model can push
        /// further pages inside the modal.
        /// </summary>
        protected virtual Page CreateContainerPage(Page page)
        {
            return CreateModalContainer(page);
        }

        /// <summary>
        /// A navigation container of its own for a modal page; it leaves FreshIOC when popped.
        /// </summary>
        internal static FreshNavigationContainer CreateModalContainer(Page page)
        {
            var container = new FreshNavigationContainer(page, Guid.NewGuid().ToString());
            container._isModalContainer = true;
            return container;
        }

        internal void ForgetModalContainer()
        {
            if (_isModalContainer)
            {
                FreshIOC.Container.Unregister<IFreshNavigationService>(NavigationServiceName);
            }
        }
    }
}
