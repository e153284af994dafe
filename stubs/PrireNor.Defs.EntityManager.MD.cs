// Stand-in for the missing product library PrireNor.Defs.EntityManager.MD: the metadata of attribute
// types (what kind of value an attribute holds).
using Prirenor.DA.Defs;

namespace PrireNor.Defs.EntityManager.MD
{
    public partial interface IAttributeTypeMD
    {
        bool IsNumeric { get; }

        bool IsBoolean { get; }

        bool IsDateTime { get; }

        bool IsImageUpload { get; }

        bool IsFileUpload { get; }
    }

    /// <summary>The attribute type of a data type.</summary>
    public partial class AttributeTypeMD : IAttributeTypeMD
    {
        public AttributeTypeMD(EDataType type)
        {
            Type = type;
        }

        public EDataType Type { get; }

        public bool IsNumeric
        {
            get
            {
                switch (Type)
                {
                    case EDataType.Int: case EDataType.Integer: case EDataType.SmallInt: case EDataType.SmallInteger:
                    case EDataType.BigInt: case EDataType.BigInteger: case EDataType.Numeric: case EDataType.Decimal:
                    case EDataType.Real: case EDataType.Float: case EDataType.Currency: case EDataType.OracleNumber:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsBoolean => Type == EDataType.Bool || Type == EDataType.Boolean || Type == EDataType.TypeBool;

        public bool IsDateTime => Type == EDataType.Date || Type == EDataType.ADate || Type == EDataType.DateTime || Type == EDataType.Datetime || Type == EDataType.SmallDateTime;

        public bool IsImageUpload => Type == EDataType.Image;

        public bool IsFileUpload => Type == EDataType.File || Type == EDataType.Files;

        public override string ToString() => Type.ToString();
    }
}
