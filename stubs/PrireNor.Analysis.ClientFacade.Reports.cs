// Stand-in for the missing product library PrireNor.Analysis.ClientFacade.Reports: the analytics
// components' lists (dimensions and the items of a dimension). Plain data.
using System;
using System.Collections.Generic;

namespace PrireNor.Analysis.ClientFacade.Reports
{
    public partial class DimensionInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string EntityPath { get; set; }
        public int IdWfClass { get; set; }
        public bool IsAdministrable { get; set; }
    }

    public partial class DimensionModel
    {
        public List<DimensionInfo> Dimensions { get; set; } = new List<DimensionInfo>();
    }

    public partial class DimensionItem
    {
        public string Value { get; set; }
        public int Cases { get; set; }
    }

    public partial class DimensionItemModel
    {
        public int IdDimension { get; set; }
        public string Dimension { get; set; }
        public List<DimensionItem> Items { get; set; } = new List<DimensionItem>();
    }
}
