// Stands in for Syncfusion's DataSource: the sort order that a list view applies to its items.
// Sort keeps the items in the order the descriptors give (by each named property, in turn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public DataSource()
        {
            SortDescriptors = new ObservableCollection<SortDescriptor>();
        }

        public ObservableCollection<SortDescriptor> SortDescriptors { get; }

        /// <summary>
        /// Returns the items in display order: sorted by each descriptor in turn (stable, so
        /// items that compare equal keep their source order); unsorted when there is none.
        /// </summary>
        public IList<object> Sort(IEnumerable items)
        {
            var list = items == null ? new List<object>() : items.Cast<object>().ToList();
            IOrderedEnumerable<object> ordered = null;
            foreach (var descriptor in SortDescriptors)
            {
                var current = descriptor;
                Func<object, object> key = item => current.GetValue(item);
                if (ordered == null)
                {
                    ordered = current.Direction == ListSortDirection.Descending
                        ? list.OrderByDescending(key, Comparer<object>.Default)
                        : list.OrderBy(key, Comparer<object>.Default);
                }
                else
                {
                    ordered = current.Direction == ListSortDirection.Descending
                        ? ordered.ThenByDescending(key, Comparer<object>.Default)
                        : ordered.ThenBy(key, Comparer<object>.Default);
                }
            }
            return ordered == null ? list : ordered.ToList();
        }
    }

    public class SortDescriptor
    {
        /// <summary>
        /// Name of the item property to sort by.
        /// </summary>
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }

        internal object GetValue(object item)
        {
            if (item == null || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }
            var property = item.GetType().GetProperty(PropertyName);
            return property == null ? null : property.GetValue(item);
        }
    }

    public enum ListSortDirection
    {
        Ascending,
        Descending
    }
}
