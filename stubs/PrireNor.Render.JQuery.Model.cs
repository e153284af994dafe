// Stand-in for the missing product library PrireNor.Render.JQuery.Model: the models the form renderer
// draws (a model is named and holds its values as JSON).
namespace PrireNor.Render.JQuery.Model
{
    using Newtonsoft.Json.Linq;

    public abstract partial class AbstractModel
    {
        /// <summary>The kind of the model (the view that draws it is chosen by it).</summary>
        public virtual string ModelType => GetType().Name;

        /// <summary>The model's values.</summary>
        public abstract JObject ToJson();
    }

    /// <summary>A model of plain values (a form's answer, a message...).</summary>
    public partial class ValuesModel : AbstractModel
    {
        public ValuesModel(JObject values)
        {
            Values = values ?? new JObject();
        }

        public JObject Values { get; }

        public override JObject ToJson() => Values;
    }
}
