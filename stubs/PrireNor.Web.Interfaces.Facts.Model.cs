// Stand-in for the missing product library PrireNor.Web.Interfaces.Facts.Model: facts (relations
// between entities: collections, stuff of a stakeholder).
using System;

namespace PrireNor.Web.Interfaces.Facts.Model
{
    /// <summary>A fact: a relation between a left and a right entity.</summary>
    public partial class EntityFact
    {
    }
}
