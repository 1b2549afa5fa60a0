// Stands in for Xamarin.Forms.Platform.Android: the Forms activity that loads the app and drives
// its lifecycle, and the renderer and effect base classes. Nothing is drawn: a renderer makes its
// native view and hands on the element's changes, so the app's renderers run as on the phone.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Loads the Forms application (LoadApplication) and, as Android would, sends it Start on the
    /// activity's first start, Sleep on pause and Resume when it comes back; puts the application's
    /// elements on the platform (IsPlatformEnabled) as they are added, and shows its main page
    /// (Appearing) once the activity is resumed, and each new main page.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private global::Xamarin.Forms.Application _application;
        private Page _shownPage;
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
            }
            _application = application;
            global::Xamarin.Forms.Application.Current = application;
            application.PropertyChanged += _OnApplicationPropertyChanged;
            application.DescendantAdded += _OnDescendantAdded;
            application.ModalPushing += _OnModalPushing;
            _EnablePlatform(application);
            if (_resumed)
            {
                _ShowMainPage();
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
            _ShowMainPage();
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
                // over the old one go with it.
                var navigation = _application.MainPage.Navigation;
                while (navigation.ModalStack.Count > 0 && navigation.PopModalAsync(false).IsCompleted)
                {
                }
            }
            if (e.PropertyName == nameof(global::Xamarin.Forms.Application.MainPage) && _resumed)
            {
                _ShowMainPage();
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
        /// What the phone's renderers do for every element they show: the element is on the
        /// platform (so, for example, a page's alerts go out at once).
        /// </summary>
        private static void _EnablePlatform(Element element)
        {
            var visualElement = element as VisualElement;
            if (visualElement != null)
            {
                visualElement.IsPlatformEnabled = true;
                visualElement.FocusChangeRequested -= _OnFocusChangeRequested;
                visualElement.FocusChangeRequested += _OnFocusChangeRequested;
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

        private void _ShowMainPage()
        {
            var page = _application?.MainPage;
            if (page == _shownPage)
            {
                return;
            }
            var previous = _shownPage;
            _shownPage = page;
            if (previous != null)
            {
                ((IPageController)previous).SendDisappearing();
            }
            if (page != null)
            {
                ((IPageController)page).SendAppearing();
            }
        }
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
    /// Renders one element. SetElement (called by the host here) raises OnElementChanged, and the
    /// element's property changes reach OnElementPropertyChanged.
    /// </summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IRegisterable where TElement : VisualElement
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
