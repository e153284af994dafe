// Stand-in for the missing product library Prirenor.Metadata.Entities.Contexts: the contexts of a
// stakeholder (the entities it sees as its stuff).
using System;

namespace Prirenor.Metadata.Entities.Contexts
{
    /// <summary>A context of a stakeholder.</summary>
    public partial class Context
    {
    }
}
