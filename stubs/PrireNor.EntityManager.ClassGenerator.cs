// Stand-in for the missing product library PrireNor.EntityManager.ClassGenerator: the entity class
// builder (the stand-in has no generated classes: entities are read from the seed data, so the
// assembly it gives is the one holding the entity manager's classes).
using System.Reflection;

namespace PrireNor.EntityManager.ClassGenerator
{
    /// <summary>Gives the assembly that holds the entity classes.</summary>
    public static partial class EntityBuilder
    {
        public static Assembly GetAssembly()
        {
            return typeof(PrireNor.EntityManager.CEntity).Assembly;
        }
    }
}
