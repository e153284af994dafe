/*
 * Defines the JSON shape of a user's window preferences, which the users controller serializes to
 * text and stores under a setting name. All options sit under a single "workportal" object.
 * Per-view column layouts nest further as a dictionary of ColumnsDisplayOptions, each holding a
 * column order, one sort and per-column visibility and size. Every property ignores nulls, so a
 * stored document carries only the options a client sent. For the non-nullable int, Guid and
 * DateTime members the null rule has no effect, and their default values are always written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.User.Model
{
    /// <summary>
    /// Root object; the controller's sidebar override on read expects the stored JSON to contain
    /// this "workportal" object.
    /// </summary>
    public class WindowPreferencesVO
    {
        [JsonProperty("workportal")]
        public WorkPortalPreferences WorkPortalPreferences { get; set; }
    }

    public class WorkPortalPreferences
    {
        /// <summary>
        /// Kept as text, not a number, so whatever string the client sends is stored as it came.
        /// </summary>
        [JsonProperty("numberRows", NullValueHandling = NullValueHandling.Ignore)]
        public string NumberRows { get; set; }

        /// <summary>
        /// A missing version deserializes to 0 and is still written out, since an int is never
        /// null.
        /// </summary>
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public int Version { get; set; }

        [JsonProperty("maintenanceGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid MaintenanceGuid { get; set; }

        [JsonProperty("maintenanceModifiedDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime MaintenanceModifiedDate { get; set; } 

        /// <summary>
        /// The nullable flags and counts let an omitted option stay absent from the stored JSON
        /// instead of turning into false or 0.
        /// </summary>
        [JsonProperty("maximizeModals", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MaximizeModals { get; set; }

        [JsonProperty("collapseSidebars", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CollapseSidebars { get; set; }

        [JsonProperty("goToInbox", NullValueHandling = NullValueHandling.Ignore)]
        public bool? GoToInbox { get; set; }

        [JsonProperty("activityCollapseSidebars", NullValueHandling = NullValueHandling.Ignore)]
        public  bool? ActivityCollapseSidebars { get; set; }

        [JsonProperty("goToInboxOnActivityExit", NullValueHandling = NullValueHandling.Ignore)]
        public bool? GoToInboxOnActivityExit { get; set; }

        [JsonProperty("inboxItemsPerPage", NullValueHandling = NullValueHandling.Ignore)]
        public int? InboxItemsPerPage { get; set; }

        [JsonProperty("queriesItemsPerPage", NullValueHandling = NullValueHandling.Ignore)]
        public int? QueriesItemsPerPage { get; set; }

        [JsonProperty("defaultOpenInboxWorkflowId", NullValueHandling = NullValueHandling.Ignore)]
        public int? DefaultOpenInboxWorkflowId { get; set; }
        [JsonProperty("inboxViewType", NullValueHandling = NullValueHandling.Ignore)]
        public  string InboxViewType { get; set; }

        [JsonProperty("newWorkPortalActive", NullValueHandling = NullValueHandling.Ignore)]
        public  bool? NewWorkPortalActive { get; set; }

        /// <summary>
        /// Keys are whatever names the client sends; each maps to that view's column layout.
        /// </summary>
        [JsonProperty("columnsDisplayOptions", NullValueHandling = NullValueHandling.Ignore)]
        public  Dictionary<string, ColumnsDisplayOptions> ColumnsDisplayOptions { get; set; }

        [JsonProperty("rowDensity", NullValueHandling = NullValueHandling.Ignore)]
        public string RowDensity { get; set; }

        /// <summary>
        /// Typed dynamic, so Json.NET keeps any JSON shape here, objects and arrays as JToken
        /// trees, with no validation.
        /// </summary>
        [JsonProperty("inboxItemsOrder", NullValueHandling = NullValueHandling.Ignore)]
        public dynamic InboxItemsOrder { get; set; }

        /// <summary>
        /// Like MaintenanceGuid, a missing value becomes Guid.Empty and is written back out that
        /// way.
        /// </summary>
        [JsonProperty("defaultOpenInboxSmartInboxId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid DefaultOpenInboxSmartInboxId { get; set; }
    }

    public class ColumnsDisplayOptions
    {
        [JsonProperty("columnsOrder", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> ColumnsOrder { get; set; }

        /// <summary>
        /// Only one sort column and direction per view; direction is free text and not checked
        /// here.
        /// </summary>
        [JsonProperty("sortTable", NullValueHandling = NullValueHandling.Ignore)]
        public SortOptions SortTable { get; set; }

        [JsonProperty("columnsOptions", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, ColumnsOptions> ColumnsOptions { get; set; }
    }

    public class SortOptions
    {
        [JsonProperty("column", NullValueHandling = NullValueHandling.Ignore)]
        public string Column { get; set; }

        [JsonProperty("direction", NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }
    }

    public class ColumnsOptions
    {
        [JsonProperty("visible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Visible { get; set; }

        /// <summary>
        /// A double, so fractional widths survive round-trips; no unit or range is enforced here.
        /// </summary>
        [JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
        public double? Size { get; set; }
    }
}
