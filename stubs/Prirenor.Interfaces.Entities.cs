// Stand-in for the missing product library Prirenor.Interfaces.Entities: the kinds of entity.
namespace Prirenor.Interfaces.Entities
{
    public enum EntityType
    {
        Master,
        Parameter,
        Stakeholder,
        System,
        Adhoc,
        CaseInfo
    }
}
