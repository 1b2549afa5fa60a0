/*
 * Carries an action that receives the chosen group.
 */
using System;
using IO.Swagger.Model;

namespace BrivoNex.Models.Manage
{
    public class GroupSelectCallback
    {
        public Action<CommonGroupResponse> Callback { get; set; }
    }
}
