/*
 * Page whose logic comes from CDimensionEdit; it declares only the form, and its own Page_Load is
 * empty.
 */
using System;

namespace PrivaTo.App.Cockpit
{
    /// <summary>
    ///		Descripción breve de DimensionEdit.
    /// </summary>
    public class DimensionEdit : PrireNor.UI.Analysis.CDimensionEdit
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, System.EventArgs e) { }
    }
}
