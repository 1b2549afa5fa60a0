/*
 * Pairs a group returned by the API with a selected flag; the constructor sets both, and both can
 * change later.
 */
using IO.Swagger.Model;

namespace BrivoNex.Models.Manage
{
    public class AllDevicesGroup
    {
        public AllDevicesGroup(CommonGroupResponse _group, bool _selected) 
        {
            this.Group = _group;
            this.IsSelected = _selected;
        }

        public CommonGroupResponse Group { get; set; }
        public bool IsSelected { get; set; }
    }
}
