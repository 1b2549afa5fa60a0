/*
 * Carries an action that receives the finished HistoryFilters.
 */
using System;

namespace BrivoNex.Models.Manage
{
    public class HistoryFiltersCallback
    {
        public Action<HistoryFilters> Callback { get; set; }
    }
}
