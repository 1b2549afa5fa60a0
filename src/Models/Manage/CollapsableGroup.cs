/*
 * Pairs an API group with a collapsed flag.
 */
using IO.Swagger.Model;

namespace BrivoNex.Models.Manage
{
    public class CollapsableGroup
    {
        public CommonGroupResponse Data { get; set; }
        public bool IsCollapsed { get; set; }
    }
}
