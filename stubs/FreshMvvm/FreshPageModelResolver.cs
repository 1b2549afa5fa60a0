// Stands in for FreshMvvm's FreshPageModelResolver: builds a page model (IoC) and finds its page by
// name in the page model's assembly ("PageModel" -> "Page" in the full name, so
// App.PageModels.Area.XPageModel -> App.Pages.Area.XPage), then joins the two.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            return ResolvePageModel(initData, pageModel);
        }

        public static Page ResolvePageModel(Type pageModelType, object initData)
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType);
            return ResolvePageModel(initData, pageModel);
        }

        /// <summary>
        /// Builds the page of this page model, wires Appearing/Disappearing to ViewIsAppearing/
        /// ViewIsDisappearing, sets CurrentPage and CoreMethods, calls Init(initData) and makes the
        /// page model the page's BindingContext.
        /// </summary>
        public static Page ResolvePageModel(object initData, FreshBasePageModel pageModel)
        {
            var pageType = GetPageType(pageModel.GetType());
            var page = (Page)FreshIOC.Container.Resolve(pageType);

            pageModel.WirePageEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;

            return page;
        }

        /// <summary>
        /// The page type that goes with a page model type.
        /// </summary>
        public static Type GetPageType(Type pageModelType)
        {
            var pageName = pageModelType.FullName.Replace("PageModel", "Page").Replace("ViewModel", "Page");
            var pageType = pageModelType.Assembly.GetType(pageName);
            if (pageType == null)
            {
                throw new InvalidOperationException($"No page {pageName} was found for {pageModelType.FullName}.");
            }

            return pageType;
        }
    }
}
