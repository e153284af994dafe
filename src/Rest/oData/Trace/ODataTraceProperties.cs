/*
 * Trace properties for OData traces, with a Title used in file names and a default category.
 */
using System.Diagnostics;
using Prirenor.Trace;
using PrireNor.Defs.Traces;

namespace PrivaTo.Rest.oData.Trace
{
    public class ODataTraceProperties : TracePropertiesBase
    {
        /// <summary>
        /// Computed once for the type: "G" gives the enum member name.
        /// </summary>
        private static readonly string DefaultCategory = PrirenorTraceCategory.Default.ToString("G");

        public override string Category { get; set; } = DefaultCategory;
        public string Title { get; set; }


        public ODataTraceProperties()
        {
        }
    }
}
