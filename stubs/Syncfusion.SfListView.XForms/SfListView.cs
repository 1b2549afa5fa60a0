// Stands in for Syncfusion's SfListView: a templated list with no drawing. It builds its header,
// one view per item (in the order its DataSource sorts them), the load-more view while busy and
// its footer as child views, so their bindings resolve: item views take the item as
// BindingContext, the others take the list's own BindingContext (the page model). Selection
// follows SelectionMode and runs SelectionChangedCommand; TapItem does what a tap on a row does,
// and ScrollToEnd what reaching the end of the list does (LoadMoreCommand).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnItemTemplateChanged);

        public static readonly BindableProperty SelectedItemTemplateProperty =
            BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnItemTemplateChanged);

        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnHeaderTemplateChanged);

        public static readonly BindableProperty FooterTemplateProperty =
            BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnFooterTemplateChanged);

        public static readonly BindableProperty LoadMoreTemplateProperty =
            BindableProperty.Create(nameof(LoadMoreTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLoadMoreTemplateChanged);

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));

        public static readonly BindableProperty HeaderSizeProperty =
            BindableProperty.Create(nameof(HeaderSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty FooterSizeProperty =
            BindableProperty.Create(nameof(FooterSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty IsStickyFooterProperty =
            BindableProperty.Create(nameof(IsStickyFooter), typeof(bool), typeof(SfListView), false);

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ListViewOrientation), typeof(SfListView), ListViewOrientation.Vertical);

        public static readonly BindableProperty LoadMoreOptionProperty =
            BindableProperty.Create(nameof(LoadMoreOption), typeof(LoadMoreOption), typeof(SfListView), LoadMoreOption.None);

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty LoadMoreCommandParameterProperty =
            BindableProperty.Create(nameof(LoadMoreCommandParameter), typeof(object), typeof(SfListView), null);

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfListView), false, BindingMode.TwoWay, propertyChanged: OnIsBusyChanged);

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty SelectionChangedCommandParameterProperty =
            BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SfListView), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(Syncfusion.DataSource.DataSource), typeof(SfListView), null, propertyChanged: OnDataSourceChanged);

        private List<ItemEntry> _entries = new List<ItemEntry>();
        private View _headerView;
        private View _footerView;
        private View _loadMoreView;
        private bool _syncingSelection;

        public SfListView()
        {
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Template of a row; a DataTemplateSelector picks one per item.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Template of a selected row; without one, selected rows keep ItemTemplate.
        /// </summary>
        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        public DataTemplate FooterTemplate
        {
            get { return (DataTemplate)GetValue(FooterTemplateProperty); }
            set { SetValue(FooterTemplateProperty, value); }
        }

        /// <summary>
        /// Shown after the last row while IsBusy.
        /// </summary>
        public DataTemplate LoadMoreTemplate
        {
            get { return (DataTemplate)GetValue(LoadMoreTemplateProperty); }
            set { SetValue(LoadMoreTemplateProperty, value); }
        }

        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public Thickness ItemSpacing
        {
            get { return (Thickness)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        public double HeaderSize
        {
            get { return (double)GetValue(HeaderSizeProperty); }
            set { SetValue(HeaderSizeProperty, value); }
        }

        public double FooterSize
        {
            get { return (double)GetValue(FooterSizeProperty); }
            set { SetValue(FooterSizeProperty, value); }
        }

        public bool IsStickyFooter
        {
            get { return (bool)GetValue(IsStickyFooterProperty); }
            set { SetValue(IsStickyFooterProperty, value); }
        }

        public AutoFitMode AutoFitMode
        {
            get { return (AutoFitMode)GetValue(AutoFitModeProperty); }
            set { SetValue(AutoFitModeProperty, value); }
        }

        public ListViewOrientation Orientation
        {
            get { return (ListViewOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public LoadMoreOption LoadMoreOption
        {
            get { return (LoadMoreOption)GetValue(LoadMoreOptionProperty); }
            set { SetValue(LoadMoreOptionProperty, value); }
        }

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public object LoadMoreCommandParameter
        {
            get { return GetValue(LoadMoreCommandParameterProperty); }
            set { SetValue(LoadMoreCommandParameterProperty, value); }
        }

        /// <summary>
        /// True while more items are being loaded: the load-more view shows and reaching the end
        /// does not ask for more.
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        public object SelectionChangedCommandParameter
        {
            get { return GetValue(SelectionChangedCommandParameterProperty); }
            set { SetValue(SelectionChangedCommandParameterProperty, value); }
        }

        /// <summary>
        /// The most recently selected item still selected, null when none is. Setting it makes
        /// it the only selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<object> SelectedItems { get; }

        /// <summary>
        /// Sorts the items for display.
        /// </summary>
        public Syncfusion.DataSource.DataSource DataSource
        {
            get { return (Syncfusion.DataSource.DataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// The items in display order.
        /// </summary>
        public IReadOnlyList<object> DisplayedItems
        {
            get { return _entries.Select(e => e.Item).ToList(); }
        }

        /// <summary>
        /// The view built for each displayed item, in the same order (null where no template).
        /// </summary>
        public IReadOnlyList<View> ItemViews
        {
            get { return _entries.Select(e => e.View).ToList(); }
        }

        public View HeaderView
        {
            get { return _headerView; }
        }

        public View FooterView
        {
            get { return _footerView; }
        }

        /// <summary>
        /// The load-more view, present while IsBusy.
        /// </summary>
        public View LoadMoreView
        {
            get { return IsBusy ? _loadMoreView : null; }
        }

        /// <summary>
        /// Builds a new view of the item from SelectedItemTemplate (when the item is selected and
        /// there is one) or ItemTemplate, with the item as its BindingContext. The view is not
        /// added to the list.
        /// </summary>
        public View CreateItemView(object item)
        {
            return BuildItemView(item, UsesSelectedTemplate(item));
        }

        /// <summary>
        /// Does what a tap on the item's row does: in Single mode the item becomes the selected
        /// one, in Multiple mode its selection toggles. A change of selection runs
        /// SelectionChangedCommand with SelectionChangedCommandParameter.
        /// </summary>
        public void TapItem(object item)
        {
            // This stub raises no ItemTapped, SelectionChanging or SelectionChanged event on a
            // tap, unlike Syncfusion's list, which raises them; only SelectionChangedCommand runs
            // here.
            if (SelectionMode == SelectionMode.Single)
            {
                if (SelectedItems.Count == 1 && Equals(SelectedItems[0], item))
                {
                    return;
                }
                SelectedItem = item;
                return;
            }

            _syncingSelection = true;
            try
            {
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                    if (Equals(SelectedItem, item))
                    {
                        SelectedItem = SelectedItems.LastOrDefault();
                    }
                }
                else
                {
                    SelectedItems.Add(item);
                    SelectedItem = item;
                }
            }
            finally
            {
                _syncingSelection = false;
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Does what scrolling to the end of the list does: unless the list is busy or has no
        /// load-more option, runs LoadMoreCommand with LoadMoreCommandParameter when it can
        /// execute. Returns whether it ran.
        /// </summary>
        public bool ScrollToEnd()
        {
            if (LoadMoreOption == LoadMoreOption.None || IsBusy)
            {
                return false;
            }
            var command = LoadMoreCommand;
            var parameter = LoadMoreCommandParameter;
            if (command == null || !command.CanExecute(parameter))
            {
                return false;
            }
            command.Execute(parameter);
            return true;
        }

        /// <summary>
        /// Nothing is arranged or sized in this stub: the child views are never positioned, and
        /// ItemSize, ItemSpacing, HeaderSize, FooterSize, IsStickyFooter, AutoFitMode and
        /// Orientation are only stored. Syncfusion's list uses these values to lay out its rows.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }

        private bool UsesSelectedTemplate(object item)
        {
            return SelectedItemTemplate != null && item != null && SelectedItems.Contains(item);
        }

        private View BuildItemView(object item, bool selected)
        {
            var view = BuildView(selected ? SelectedItemTemplate : ItemTemplate, item);
            if (view != null)
            {
                view.BindingContext = item;
            }
            return view;
        }

        private View BuildView(DataTemplate template, object item)
        {
            var selector = template as DataTemplateSelector;
            if (selector != null)
            {
                template = selector.SelectTemplate(item, this);
            }
            if (template == null)
            {
                return null;
            }
            // A ViewCell's view stands for the row; other content must be a view.
            var content = template.CreateContent();
            var cell = content as ViewCell;
            return cell != null ? cell.View : content as View;
        }

        private IList<object> ItemsInDisplayOrder()
        {
            var source = ItemsSource;
            if (source == null)
            {
                return new List<object>();
            }
            // Only sorting is taken from the DataSource here, whereas Syncfusion's list also shows
            // the groups and filtering set on its DataSource.
            if (DataSource != null)
            {
                return DataSource.Sort(source);
            }
            return source.Cast<object>().ToList();
        }

        /// <summary>
        /// Brings the item views in line with the items: views of items still shown (in the same
        /// selected state) are kept, the others are built anew.
        /// </summary>
        private void RefreshItems(bool rebuild)
        {
            var kept = new Dictionary<object, Queue<ItemEntry>>(ReferenceEqualityComparer.Instance);
            if (!rebuild)
            {
                foreach (var entry in _entries)
                {
                    if (entry.Item == null)
                    {
                        continue;
                    }
                    Queue<ItemEntry> queue;
                    if (!kept.TryGetValue(entry.Item, out queue))
                    {
                        queue = new Queue<ItemEntry>();
                        kept.Add(entry.Item, queue);
                    }
                    queue.Enqueue(entry);
                }
            }

            var entries = new List<ItemEntry>();
            foreach (var item in ItemsInDisplayOrder())
            {
                var selected = UsesSelectedTemplate(item);
                Queue<ItemEntry> queue;
                if (item != null && kept.TryGetValue(item, out queue) && queue.Count > 0 && queue.Peek().Selected == selected)
                {
                    entries.Add(queue.Dequeue());
                }
                else
                {
                    // A view is built for every item here, unlike Syncfusion's list, which creates
                    // views only for the rows in sight and reuses them as it scrolls.
                    entries.Add(new ItemEntry { Item = item, Selected = selected, View = BuildItemView(item, selected) });
                }
            }
            _entries = entries;
            RefreshChildren();
        }

        private void RefreshChildren()
        {
            var desired = new List<View>();
            if (_headerView != null)
            {
                desired.Add(_headerView);
            }
            foreach (var entry in _entries)
            {
                if (entry.View != null)
                {
                    desired.Add(entry.View);
                }
            }
            if (_loadMoreView != null && IsBusy)
            {
                desired.Add(_loadMoreView);
            }
            if (_footerView != null)
            {
                desired.Add(_footerView);
            }

            var wanted = new HashSet<View>(desired);
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(Children[i]))
                {
                    Children.RemoveAt(i);
                }
            }
            for (int i = 0; i < desired.Count; i++)
            {
                if (i < Children.Count && ReferenceEquals(Children[i], desired[i]))
                {
                    continue;
                }
                Children.Remove(desired[i]);
                Children.Insert(i, desired[i]);
            }
        }

        private void OnSelectionChanged()
        {
            RefreshItems(false);
            var command = SelectionChangedCommand;
            var parameter = SelectionChangedCommandParameter;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Drops from the selection, without running the command, the items no longer shown.
        /// </summary>
        private void PruneSelection()
        {
            var items = new HashSet<object>(ItemsInDisplayOrder().Where(i => i != null));
            _syncingSelection = true;
            try
            {
                for (int i = SelectedItems.Count - 1; i >= 0; i--)
                {
                    if (!items.Contains(SelectedItems[i]))
                    {
                        SelectedItems.RemoveAt(i);
                    }
                }
                if (SelectedItem != null && !SelectedItems.Contains(SelectedItem))
                {
                    SelectedItem = SelectedItems.LastOrDefault();
                }
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PruneSelection();
            RefreshItems(false);
        }

        private void OnSortDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshItems(false);
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingSelection)
            {
                return;
            }
            _syncingSelection = true;
            try
            {
                SelectedItem = SelectedItems.LastOrDefault();
            }
            finally
            {
                _syncingSelection = false;
            }
            OnSelectionChanged();
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (list._syncingSelection)
            {
                return;
            }
            list._syncingSelection = true;
            try
            {
                list.SelectedItems.Clear();
                if (newValue != null)
                {
                    list.SelectedItems.Add(newValue);
                }
            }
            finally
            {
                list._syncingSelection = false;
            }
            list.OnSelectionChanged();
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            var oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= list.OnItemsCollectionChanged;
            }
            var newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += list.OnItemsCollectionChanged;
            }
            // A new source starts with nothing selected.
            list._syncingSelection = true;
            try
            {
                list.SelectedItems.Clear();
                list.SelectedItem = null;
            }
            finally
            {
                list._syncingSelection = false;
            }
            list.RefreshItems(false);
        }

        private static void OnItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).RefreshItems(true);
        }

        private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            var oldSource = oldValue as Syncfusion.DataSource.DataSource;
            if (oldSource != null)
            {
                oldSource.SortDescriptors.CollectionChanged -= list.OnSortDescriptorsChanged;
            }
            var newSource = newValue as Syncfusion.DataSource.DataSource;
            if (newSource != null)
            {
                newSource.SortDescriptors.CollectionChanged += list.OnSortDescriptorsChanged;
            }
            list.RefreshItems(false);
        }

        private static void OnHeaderTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            list._headerView = list.BuildView((DataTemplate)newValue, list.BindingContext);
            list.RefreshChildren();
        }

        private static void OnFooterTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            list._footerView = list.BuildView((DataTemplate)newValue, list.BindingContext);
            list.RefreshChildren();
        }

        private static void OnLoadMoreTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            list._loadMoreView = list.BuildView((DataTemplate)newValue, list.BindingContext);
            list.RefreshChildren();
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).RefreshChildren();
        }

        private sealed class ItemEntry
        {
            public object Item;
            public bool Selected;
            public View View;
        }
    }

    /// <summary>
    /// An activity indicator for the list's load-more template.
    /// </summary>
    public class LoadMoreIndicator : ActivityIndicator
    {
    }

    /// <summary>
    /// Only two modes exist in this stub; Syncfusion's SelectionMode also has None and
    /// SingleDeselect.
    /// </summary>
    public enum SelectionMode
    {
        Single,
        Multiple
    }

    /// <summary>
    /// Syncfusion's AutoFitMode also has Height, which this stub lacks.
    /// </summary>
    public enum AutoFitMode
    {
        None,
        DynamicHeight
    }

    /// <summary>
    /// Syncfusion's LoadMoreOption also has Manual and Auto, which this stub lacks.
    /// </summary>
    public enum LoadMoreOption
    {
        None,
        AutoOnScroll
    }

    public enum ListViewOrientation
    {
        Vertical,
        Horizontal
    }
}
