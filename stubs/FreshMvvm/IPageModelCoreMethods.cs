// Stands in for FreshMvvm's IPageModelCoreMethods: what a page model can do with navigation and
// alerts (its CoreMethods).
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        /// <summary>
        /// Builds page model T and its page with the data, then pushes it on this page model's
        /// navigation container, or as a modal page wrapped in a navigation container of its own.
        /// </summary>
        Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        /// <summary>
        /// Hands the data to the previous page model's ReverseInit, then pops.
        /// </summary>
        Task PopPageModel(object data, bool modal = false, bool animate = true);

        Task PopToRoot(bool animate = true);

        /// <summary>
        /// Shows a whole navigation container (a FreshNavigationContainer or a
        /// FreshTabbedNavigationContainer) as a modal page.
        /// </summary>
        Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel basePageModel = null, bool animate = true);

        /// <summary>
        /// Makes the navigation container registered under this name the app's main page.
        /// </summary>
        void SwitchOutRootNavigation(string navigationServiceName);
    }
}
