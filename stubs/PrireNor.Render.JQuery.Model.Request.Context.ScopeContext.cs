// Stand-in for the missing product library PrireNor.Render.JQuery.Model.Request.Context.ScopeContext: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Render.JQuery.Model.Request.Context.ScopeContext
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Render.JQuery.Model.Request.Context.ScopeContext
{
    using System;

    /// <summary>The entity a form is rendered for.</summary>
    public partial class EntityScopeContext
    {
        public int IdEntity { get; set; }

        public Guid GuidEntity { get; set; }
    }
}
