// Stand-in for the missing product library Prirenor.Metadata.Entities.Enum: the kinds of entities,
// attributes and relations in the metadata.
namespace Prirenor.Metadata.Entities.Enum
{
    public enum EntityType
    {
        Master,
        Parameter,
        Application,
        Stakeholder,
        System,
        CaseInfo,
        Adhoc,
        AdhocParameter,
        AdHocParameter,
        AdHocMaster
    }

    public enum AttribType
    {
        Varchar,
        Char,
        Memo,
        MediumText,
        Text,
        LogicalBoolean,
        DateTime,
        Date,
        Currency,
        Money,
        Float,
        Integer,
        LongInteger,
        Numeric,
        DoublePrecision,
        Decimal,
        OracleNumber,
        SingleColumnNumber,
        Maestra,
        RelatedEntity,
        AdhocParameter,
        Grouping,
        Image,
        MultiFile,
        ImageMultiFile,
        SingleFile,
        TaskActivityAttachment
    }

    public enum FactRelationalType
    {
        OneToOne,
        OneToN,
        NToM
    }
}
