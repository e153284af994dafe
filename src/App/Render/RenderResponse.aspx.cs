/*
 * A page that renders a model: DoRender wraps the current HTTP context, gets a matching view from
 * ViewFactory and hands the model to it.
 */
using System;
using System.Web;
using PrireNor.Render.JQuery.Model;
using PrireNor.Render.JQuery.View;
using PrireNor.Render.JQuery.View.Views;

namespace PrivaTo.App.Render
{
    public partial class RenderResponse : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Renders the form
        /// </summary>
        protected void DoRender(AbstractModel model)
        {
            PrireNorRenderContext context = new PrireNorRenderContext(Context);
            // The view is chosen from both the context and the model.
            AbstractView view = ViewFactory.GetView(context, model);
            view.Render(model);
        }
    }
}
