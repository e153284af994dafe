// Stand-in for the missing product library Prirenor.Metadata.BusinessRules: the kinds and data types of
// business rules.
namespace Prirenor.Metadata.BusinessRules
{
    public enum RuleType
    {
        Library,
        Process,
        Entity
    }

    public enum RuleDataType
    {
        Object,
        String,
        Int,
        Int64,
        Decimal,
        Double,
        Boolean,
        DateTime,
        Guid,
        Json
    }
}
