// Stand-in for the missing product library PrireNor.BL.Entity.ActionMapping: one entity mapping of a
// new case (an xpath of the case entity and the surrogate keys it points to).
using System.Collections.Generic;

namespace PrireNor.BL.Entity.ActionMapping
{
    public partial class Mapping
    {
        public string Xpath { get; set; }
        /// <summary>The surrogate keys (JSON numbers: long values once read).</summary>
        public List<object> SurrogateKey { get; set; } = new List<object>();
    }
}
