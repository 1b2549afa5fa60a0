/*
 * A request for a new name, shown with a title and description. The answer comes back through tcs
 * as a string.
 */
using System.Threading.Tasks;

namespace BrivoNex.Models.Manage
{
    public class ChangeNameCallback
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string CurrentName { get; set; }
        public TaskCompletionSource<string> tcs { get; set; }
    }
}
