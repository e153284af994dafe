// Stand-in for the missing product library Prirenor.MD.BusinessEntities.Rendering: the definition of a
// form control or layout as the renderer reads it (JSON).
namespace Prirenor.MD.BusinessEntities.Rendering
{
    public partial class RenderDefinition
    {
        public string Name { get; set; }

        /// <summary>The definition's JSON; its "type" names the control ("adhoc", "layout", "container"...).</summary>
        public string Definition { get; set; }
    }
}
