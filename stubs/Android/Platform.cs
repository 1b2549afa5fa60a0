// Stands in for Xamarin.Forms.Platform.Android: the Forms activity that loads the app and drives
// its lifecycle, and the renderer and effect base classes. Nothing is drawn: a renderer makes its
// native view and hands on the element's changes, so the app's renderers run as on the phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Loads the Forms application (LoadApplication) and, as Android would, sends it Start on the
    /// activity's first start, Sleep on pause and Resume when it comes back; puts the application's
    /// elements on the platform (IsPlatformEnabled, with the renderer registered for each) as they
    /// are added; shows the pages on screen (Appearing) once the activity is resumed, and raises
    /// Disappearing and Appearing as they change; hands the back button to the pages.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private global::Xamarin.Forms.Application _application;
        private List<Page> _shownPages = new List<Page>();
        private bool _replacingMainPage;
        private bool _started;
        private bool _resumed;
        private bool _asleep;
        private static VisualElement _focused;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            if (_application != null)
            {
                _application.PropertyChanged -= _OnApplicationPropertyChanged;
                _application.DescendantAdded -= _OnDescendantAdded;
                _application.ModalPushing -= _OnModalPushing;
                _application.ModalPushed -= _OnModalChanged;
                _application.ModalPopped -= _OnModalChanged;
            }
            _application = application;
            global::Xamarin.Forms.Application.Current = application;
            application.PropertyChanged += _OnApplicationPropertyChanged;
            application.DescendantAdded += _OnDescendantAdded;
            application.ModalPushing += _OnModalPushing;
            application.ModalPushed += _OnModalChanged;
            application.ModalPopped += _OnModalChanged;
            _EnablePlatform(application);
            _ShowPages();
        }

        /// <summary>
        /// The phone's back button: the top modal page, else the main page, gets it first
        /// (SendBackButtonPressed), and one that does not handle it is popped (a modal page closes,
        /// a navigation page goes back one page); with nothing to go back to, the app goes to the
        /// background.
        /// </summary>
        public override void OnBackPressed()
        {
            var page = _TopPage();
            if (page == null || !page.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _resumed = true;
            if (_application != null && _asleep)
            {
                _asleep = false;
                _application.SendResume();
            }
            _ShowPages();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _resumed = false;
            if (_application != null)
            {
                _asleep = true;
                _application.SendSleep();
            }
        }

        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void _OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(global::Xamarin.Forms.Application.MainPage))
            {
                // As on the phone, a new main page takes the whole screen: the modal pages shown
                // over the old one go with it, without showing what lay below them.
                var navigation = _application.MainPage.Navigation;
                _replacingMainPage = true;
                while (navigation.ModalStack.Count > 0 && navigation.PopModalAsync(false).IsCompleted)
                {
                }
                _replacingMainPage = false;
                // The new main page is put on the platform, as LoadApplication does the first one.
                _EnablePlatform(_application.MainPage);
                _ShowPages();
            }
        }

        private void _OnModalChanged(object sender, ModalEventArgs e)
        {
            _ShowPages();
        }

        private void _OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
            {
                _ShowPages();
            }
        }

        private void _OnDescendantAdded(object sender, ElementEventArgs e)
        {
            _EnablePlatform(e.Element);
        }

        /// <summary>
        /// Modal pages are not children of the application: each is put on the platform itself.
        /// </summary>
        private void _OnModalPushing(object sender, ModalPushingEventArgs e)
        {
            e.Modal.DescendantAdded -= _OnDescendantAdded;
            e.Modal.DescendantAdded += _OnDescendantAdded;
            _EnablePlatform(e.Modal);
        }

        /// <summary>
        /// What the phone's platform does for every element it shows: the element gets its
        /// renderer, if one is registered for it, and is on the platform (so, for example, a page's
        /// alerts go out at once); a page's navigation and tab changes reach the screen.
        /// </summary>
        private void _EnablePlatform(Element element)
        {
            var visualElement = element as VisualElement;
            if (visualElement != null)
            {
                if (!visualElement.IsPlatformEnabled)
                {
                    (Registrar.Registered.GetHandlerForObject<IRegisterable>(visualElement, this) as IVisualElementRenderer)?.SetElement(visualElement);
                }
                visualElement.IsPlatformEnabled = true;
                visualElement.FocusChangeRequested -= _OnFocusChangeRequested;
                visualElement.FocusChangeRequested += _OnFocusChangeRequested;
            }
            if (element is IPageContainer<Page>)
            {
                element.PropertyChanged -= _OnPagePropertyChanged;
                element.PropertyChanged += _OnPagePropertyChanged;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                _EnablePlatform(child);
            }
        }

        /// <summary>
        /// What a renderer does for Focus() and Unfocus(): the element takes the phone's one focus
        /// (IsFocused), which the element that had it loses.
        /// </summary>
        private static void _OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus)
            {
                if (_focused != null && _focused != element)
                {
                    _focused.SetValue(VisualElement.IsFocusedPropertyKey, false);
                }
                _focused = element;
            }
            else if (_focused == element)
            {
                _focused = null;
            }
            element.SetValue(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        /// <summary>
        /// The page on top of the screen: the last modal page, else the main page.
        /// </summary>
        private Page _TopPage()
        {
            var main = _application?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>
        /// What the phone's renderers do as the screen changes (a new main page, a modal page, a
        /// push or pop, another tab) while the activity is resumed: the pages that leave the screen
        /// get Disappearing, the innermost first, and the pages that come get Appearing (a
        /// container's Appearing reaches its current page), once each.
        /// </summary>
        private void _ShowPages()
        {
            if (!_resumed || _replacingMainPage)
            {
                return;
            }
            var shown = new List<Page>();
            for (var page = _TopPage(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                shown.Add(page);
            }
            var gone = _shownPages.Where(page => !shown.Contains(page)).Reverse().ToList();
            var come = shown.FirstOrDefault(page => !_shownPages.Contains(page));
            _shownPages = shown;
            foreach (var page in gone)
            {
                ((IPageController)page).SendDisappearing();
            }
            // A page that left may have changed the screen again; that change showed its own pages.
            if (come != null && _shownPages == shown)
            {
                ((IPageController)come).SendAppearing();
            }
        }
    }

    /// <summary>
    /// A renderer as the platform makes it for an element (SetElement).
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// Renders one element. SetElement (called by the platform as it shows the element) raises
    /// OnElementChanged, and the element's property changes reach OnElementPropertyChanged.
    /// </summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(global::Android.Content.Context context)
            : base(context)
        {
            Context = context;
        }

        public TElement Element { get; private set; }

        protected global::Android.Content.Context Context { get; }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= _OnPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += _OnPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void _OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(global::Android.Content.Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// Makes its FormsEditText when it first gets an Editor.
    /// </summary>
    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new FormsEditText(Context));
            }
            base.OnElementChanged(e);
        }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// Makes the native view of a cell (GetCell).
    /// </summary>
    public class CellRenderer : IRegisterable
    {
        public global::Android.Views.View GetCell(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, global::Android.Content.Context context)
        {
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, global::Android.Content.Context context)
        {
            return convertView ?? new global::Android.Views.View(context);
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, global::Android.Content.Context context)
        {
            return convertView ?? new global::Android.Views.ViewGroup(context);
        }
    }

    /// <summary>
    /// An effect on an Android view. Forms gives it its view (SetControl, SetContainer); the host
    /// attaches and detaches it with PerformAttach and PerformDetach.
    /// </summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
        public void PerformAttach()
        {
            OnAttached();
        }

        public void PerformDetach()
        {
            OnDetached();
        }
    }
}
