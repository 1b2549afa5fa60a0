// Stands in for FreshMvvm's FreshTabbedNavigationContainer: a TabbedPage whose tabs each hold a page
// model's page in a navigation container of its own, registered in FreshIOC under its name. A page
// model in a tab pushes onto its own tab's stack; pushes through the container itself go to the
// selected tab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedNavigationContainer : TabbedPage, IFreshNavigationService
    {
        private readonly List<Page> _tabs = new List<Page>();
        private readonly List<FreshNavigationContainer> _tabContainers = new List<FreshNavigationContainer>();

        public FreshTabbedNavigationContainer()
            : this(FreshNavigation.DefaultNavigationServiceName)
        {
        }

        public FreshTabbedNavigationContainer(string navigationServiceName)
        {
            NavigationServiceName = navigationServiceName;
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationServiceName);
        }

        public string NavigationServiceName { get; private set; }

        /// <summary>
        /// The root page of each tab (the page model's page, not its navigation container), in tab order.
        /// </summary>
        public IEnumerable<Page> TabbedPages
        {
            get { return _tabs; }
        }

        /// <summary>
        /// Builds page model T and its page (Init(data) runs now) and adds it as a tab with this
        /// title and icon.
        /// </summary>
        public virtual Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var tabName = NavigationServiceName + "/" + title;
            var pageModel = FreshIOC.Container.Resolve<T>();
            pageModel.CurrentNavigationServiceName = tabName;
            var page = FreshPageModelResolver.ResolvePageModel(data, pageModel);

            var container = new FreshNavigationContainer(page, tabName);
            container.Title = title;
            if (!string.IsNullOrEmpty(icon))
            {
                container.IconImageSource = icon;
            }

            _tabs.Add(page);
            _tabContainers.Add(container);
            Children.Add(container);

            return page;
        }

        /// <summary>
        /// Selects the tab whose root page model is a T and returns that page model (null when no
        /// tab has one).
        /// </summary>
        public virtual Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
        {
            var index = _tabs.FindIndex(p => p.GetModel() is T);
            if (index < 0)
            {
                return Task.FromResult<FreshBasePageModel>(null);
            }

            CurrentPage = _tabContainers[index];
            return Task.FromResult(_tabs[index].GetModel());
        }

        public virtual Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true)
        {
            return SelectedTabContainer().PushPage(page, model, modal, animate);
        }

        public virtual Task PopPage(bool modal = false, bool animate = true)
        {
            return SelectedTabContainer().PopPage(modal, animate);
        }

        public virtual Task PopToRoot(bool animate = true)
        {
            return SelectedTabContainer().PopToRoot(animate);
        }

        private FreshNavigationContainer SelectedTabContainer()
        {
            var selected = CurrentPage as FreshNavigationContainer ?? _tabContainers.FirstOrDefault();
            if (selected == null)
            {
                throw new InvalidOperationException($"{NavigationServiceName} has no tab.");
            }

            return selected;
        }
    }
}
