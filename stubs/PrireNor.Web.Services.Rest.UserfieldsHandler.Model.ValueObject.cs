// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserfieldsHandler.Model.ValueObject:
// a dependency (script, style sheet) of a custom user field.
namespace PrireNor.Web.Services.Rest.UserfieldsHandler.Model.ValueObject
{
    public partial class UserfieldDependency
    {
        public string Name { get; set; }

        /// <summary>The dependency's definition, a JSON object.</summary>
        public string Definition { get; set; }
    }
}
