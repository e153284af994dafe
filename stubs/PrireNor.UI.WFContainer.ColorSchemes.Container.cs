// Stand-in for the missing product library PrireNor.UI.WFContainer.ColorSchemes.Container: the colors
// the pages' tables are drawn with.
namespace PrireNor.UI.WFContainer.ColorSchemes.Container
{
    public partial class CContainerColorScheme
    {
        public static CContainerColorScheme Default { get; } = new CContainerColorScheme();

        public string HeaderBackground { get; set; } = "#1f6fb2";
        public string HeaderForeground { get; set; } = "#ffffff";
        public string Border { get; set; } = "#cccccc";

        /// <summary>The inline CSS of a table drawn in this scheme.</summary>
        public string TableStyle => "border-collapse:collapse;border:1px solid " + Border;

        public string HeaderStyle => "background:" + HeaderBackground + ";color:" + HeaderForeground + ";padding:2px 6px";

        public string CellStyle => "border:1px solid " + Border + ";padding:2px 6px";
    }
}
