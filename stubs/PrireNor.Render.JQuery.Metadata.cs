// Stand-in for the missing product library PrireNor.Render.JQuery.Metadata: metadata values of
// rendered controls (the items of a list control).
using System;

namespace PrireNor.Render.JQuery.Metadata
{
    /// <summary>One item of a list control: its id and text.</summary>
    public partial class ListItemData
    {
    }
}

namespace PrireNor.Render.JQuery.Metadata
{
    using System.Collections.Generic;

    public partial class ListItemData
    {
        public string Id { get; set; }

        public List<object> Values { get; set; } = new List<object>();
    }
}
