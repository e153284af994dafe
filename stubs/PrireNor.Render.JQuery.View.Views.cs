// Stand-in for the missing product library PrireNor.Render.JQuery.View.Views: the views that write a
// model to the response (as JSON, the renderer's answer to its client).
namespace PrireNor.Render.JQuery.View.Views
{
    using Newtonsoft.Json.Linq;
    using PrireNor.Render.JQuery.Model;

    public abstract partial class AbstractView
    {
        protected AbstractView(PrireNorRenderContext context)
        {
            Context = context;
        }

        public PrireNorRenderContext Context { get; }

        public abstract void Render(AbstractModel model);
    }

    /// <summary>Writes the model as a JSON object {type, data} (application/json).</summary>
    public partial class JsonView : AbstractView
    {
        public JsonView(PrireNorRenderContext context)
            : base(context)
        {
        }

        public override void Render(AbstractModel model)
        {
            var response = Context.HttpContext.Response;
            response.ContentType = "application/json";
            var body = new JObject { ["type"] = model.ModelType, ["data"] = model.ToJson() };
            response.Write(body.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
