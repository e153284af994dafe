// Stand-in for the missing product library PrireNor.EntityManager.Persistence: loads an entity row by class
// name ("PrireNor.EntityManager.Entities.<Entity>") and surrogate key, as an XPath-readable object.
using System;
using System.Linq;
using PrireNor.PAL;

namespace PrireNor.EntityManager.Persistence
{
    public partial class PersistenceManagerEM
    {
        /// <summary>The row as an IXPathable scope; null when the entity or row does not exist.</summary>
        public object find(string className, object surrogateKey, object context)
        {
            var name = (className ?? string.Empty).Split('.').Last();
            var definition = Stubs.EntityData.Definition(name);
            if (definition == null)
            {
                return null;
            }

            var entity = Guid.Parse((string)definition["guid"]);
            var key = Convert.ToInt64(surrogateKey);
            return Stubs.EntityData.Row(entity.ToString(), key) == null ? null : new Scope(entity, key, 0);
        }
    }
}
