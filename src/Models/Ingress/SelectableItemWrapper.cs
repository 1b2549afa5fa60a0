/*
 * Pairs any item of type T with a selected flag for selection lists.
 */
namespace BrivoNex.Models.Ingress
{
    public class SelectableItemWrapper<T>
    {
        public SelectableItemWrapper()
        {
        }

        public bool IsSelected { get; set; }
        public T Item { get; set; }
    }
}
