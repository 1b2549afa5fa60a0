// Stands in for Syncfusion's circular gauge: a plain view that keeps its headers and scales, and
// scales that keep their ranges and pointers. Its BindingContext flows on to the scales and from
// them to their ranges and pointers, so values bound on those parts resolve against the page's
// context. Nothing draws on this host.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>
    /// A plain View with no renderer, so it takes its place in the layout but shows nothing, while
    /// Syncfusion's circular gauge draws its headers, scales, ranges and pointers.
    /// </summary>
    public class SfCircularGauge : View
    {
        public SfCircularGauge()
        {
            Headers = new ObservableCollection<Header>();
            Scales = new ObservableCollection<Scale>();
            Scales.CollectionChanged += OnScalesChanged;
        }

        public ObservableCollection<Header> Headers { get; }

        public ObservableCollection<Scale> Scales { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var scale in Scales)
            {
                SetInheritedBindingContext(scale, BindingContext);
            }
        }

        private void OnScalesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (Scale scale in e.NewItems)
            {
                SetInheritedBindingContext(scale, BindingContext);
            }
        }
    }

    public class Header : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Header), null);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(Header), 12d);

        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(Header), Color.Default);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }

        public Color ForegroundColor
        {
            get { return (Color)GetValue(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }
    }

    public class Scale : BindableObject
    {
        public static readonly BindableProperty StartValueProperty =
            BindableProperty.Create(nameof(StartValue), typeof(double), typeof(Scale), 0d);

        public static readonly BindableProperty EndValueProperty =
            BindableProperty.Create(nameof(EndValue), typeof(double), typeof(Scale), 100d);

        public static readonly BindableProperty EnableAutoIntervalProperty =
            BindableProperty.Create(nameof(EnableAutoInterval), typeof(bool), typeof(Scale), false);

        public Scale()
        {
            Ranges = new ObservableCollection<Range>();
            Ranges.CollectionChanged += OnPartsChanged;
            Pointers = new ObservableCollection<Pointer>();
            Pointers.CollectionChanged += OnPartsChanged;
        }

        public double StartValue
        {
            get { return (double)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }

        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }

        public bool EnableAutoInterval
        {
            get { return (bool)GetValue(EnableAutoIntervalProperty); }
            set { SetValue(EnableAutoIntervalProperty, value); }
        }

        public ObservableCollection<Range> Ranges { get; }

        public ObservableCollection<Pointer> Pointers { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var range in Ranges)
            {
                SetInheritedBindingContext(range, BindingContext);
            }
            foreach (var pointer in Pointers)
            {
                SetInheritedBindingContext(pointer, BindingContext);
            }
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (BindableObject part in e.NewItems)
            {
                SetInheritedBindingContext(part, BindingContext);
            }
        }
    }

    /// <summary>
    /// A coloured band of the scale, from StartValue to EndValue.
    /// </summary>
    public class Range : BindableObject
    {
        public static readonly BindableProperty StartValueProperty =
            BindableProperty.Create(nameof(StartValue), typeof(double), typeof(Range), 0d);

        public static readonly BindableProperty EndValueProperty =
            BindableProperty.Create(nameof(EndValue), typeof(double), typeof(Range), 0d);

        public double StartValue
        {
            get { return (double)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }

        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }
    }

    public abstract class Pointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(Pointer), 0d);

        /// <summary>
        /// The scale value the pointer points at.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class NeedlePointer : Pointer
    {
    }

    public class RangePointer : Pointer
    {
    }
}
