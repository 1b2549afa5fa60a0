// Stands in for FreshMvvm's PageExtensions: the page model behind a page.
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class PageExtensions
    {
        public static FreshBasePageModel GetModel(this Page page)
        {
            return page.BindingContext as FreshBasePageModel;
        }
    }
}
