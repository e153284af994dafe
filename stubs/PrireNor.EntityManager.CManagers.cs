// Stand-in for the missing product library PrireNor.EntityManager.CManagers: the managers of entity
// relations and values (named by the project's files).
namespace PrireNor.EntityManager.CManagers
{
    /// <summary>Manager of the relations between entity instances.</summary>
    public static partial class CEntityRelationManager
    {
    }

    /// <summary>Manager of entity attribute values.</summary>
    public static partial class CEntityValueManager
    {
    }
}
