using System.Web.UI;
using PrireNor.UI.Analysis.DataAnalyzer;

namespace PrivaTo.App.ListaDetalle
{
    /// <summary>
    /// Phycal html for Graphic Analysis View (wizard view)
    /// </summary>
    public partial class GraphicAnalysis : CDataAnalyzerControl
    {
    }
}
