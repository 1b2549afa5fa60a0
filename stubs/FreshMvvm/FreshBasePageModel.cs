// Stands in for FreshMvvm's FreshBasePageModel: the base of every page model, with its page, its
// navigation (CoreMethods), the page model below it, and the lifecycle calls Init, ReverseInit,
// ViewIsAppearing and ViewIsDisappearing.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The page model that pushed this one (null for a root page model).
        /// </summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        /// <summary>
        /// The page built for this page model.
        /// </summary>
        public Page CurrentPage { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// The name of the navigation container this page model's page lives in.
        /// </summary>
        public string CurrentNavigationServiceName { get; set; }

        /// <summary>
        /// Called once, after the page is built and before it is shown, with the data it was pushed with.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>
        /// Called when a page model pushed from this one pops itself with data.
        /// </summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WirePageEvents(Page page)
        {
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }
    }
}
