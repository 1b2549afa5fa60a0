// Stands in for FreshMvvm's IFreshNavigationService: a navigation container that page models push
// onto and pop from, registered in FreshIOC under its name.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshNavigationService
    {
        string NavigationServiceName { get; }

        /// <summary>
        /// Pushes the page onto this container's stack, or, when modal, wrapped in a navigation
        /// container of its own onto the app's modal stack.
        /// </summary>
        Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true);

        /// <summary>
        /// Pops the top page of this container's stack, or, when modal, the top modal page.
        /// </summary>
        Task PopPage(bool modal = false, bool animate = true);

        Task PopToRoot(bool animate = true);
    }
}
