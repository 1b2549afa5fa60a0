/*
 * Json.NET shape of router settings: a list of named groups and a list of settings, each tied to a
 * group by GroupName.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace BrivoNex.Models.Manage
{
    public class RouterSettings
    {
        [JsonProperty("groups")]
        public Collection<RouterSettingsGroup> Groups { get; set; }
        [JsonProperty("settings")]
        public Collection<RouterSettingsObject> Settings { get; set; }
    }

    public class RouterSettingsGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class RouterSettingsObject {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("groupName")]
        public string GroupName { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Typed as object so any JSON value fits: numbers, strings, booleans, or JSON tokens for
        /// nested data.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
        [JsonProperty("pattern")]
        public string Pattern { get; set; }
        [JsonProperty("enum")]
        public Collection<string> Enum { get; set; }
        /// <summary>
        /// Nullable, so a setting without min or max bounds reads as null.
        /// </summary>
        [JsonProperty("min")]
        public int? Min { get; set; }
        [JsonProperty("max")]
        public int? Max { get; set; }
    }
}
