// Stand-in for the missing product library PrireNor.BL.EntityTemplates: the templates of entities and
// process entities, computed from the entity metadata.
using System;
using Prirenor.Injection.Attributes;

namespace PrireNor.BL.EntityTemplates
{
    public partial interface ITemplates
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Templates : ITemplates
    {
    }
}
