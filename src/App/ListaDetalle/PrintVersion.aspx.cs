/*
 * Chooses which print form backs the printable page, based on the bEntity value read through
 * ReadQFInt.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;


namespace PrivaTo.App.ListaDetalle
{
    public class PrintVersion : CSite
    {

        override public object GetMagicFormInstance()
        {
            // With the fallback 0 passed here, an absent value gives CPrintMagicForm, and any
            // nonzero value, for example 1, gives CPrintEntityMagicForm.
            if (this.ReadQFInt("bEntity", 0) == 0)
                return new CPrintMagicForm(this);
            else
                return new CPrintEntityMagicForm(this);
        }

    }
}
