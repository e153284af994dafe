// Stand-in for the missing product library PrireNor.Defs.ValueObjects: shared value objects (the
// category tree that a user may start cases from).
using System;
using System.Collections.Generic;

namespace PrireNor.Defs.ValueObjects
{
    public partial class CategoryProcessInfoVO
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string DisplayName { get; set; }
        public bool IsLiveProcess { get; set; }
    }

    public partial class CategoryInfoVO
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int IdApplication { get; set; }
        public string ApplicationDisplayName { get; set; }
        public List<CategoryProcessInfoVO> Processes { get; set; } = new List<CategoryProcessInfoVO>();
    }
}
