/*
 * Converts a raw field value to a .NET value chosen by a column type, given either as an EDataType
 * or as a SQL type name. Both overloads first map the type to a TypeCode. They then share one
 * conversion that turns empty values into null for string codes before calling Convert.ChangeType.
 * Unknown types fall back to String in both maps, so the value comes back in its string form.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
   using Prirenor.DA.Defs;
   using Prirenor.Injection.Attributes;

   /// <summary>
   /// Util for determine typecode for mapear a diferentes db
   /// </summary>
   [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class TypeFieldUtil : ITypeFieldUtil
    {
        public object GetValue(object valueField, EDataType type)
        {
            // Example: GetValue("42", EDataType.Int32) maps to TypeCode.Int32 and returns the
            // integer 42.
            var typeCode = GetTypeCode(type);
            return GetValue(valueField, typeCode);
        }

        public object GetValue(object valueField, string type)
        {
            // Type names are compared after upper-casing, so "int" and "INT" give the same code.
            var typeCode = GetTypeCode(type);
            return GetValue(valueField, typeCode);
        }

        private global::System.TypeCode GetTypeCode(EDataType type)
        {
            global::System.TypeCode typeCode;
            switch (type)
            {
                case EDataType.Int64:
                    typeCode = global::System.TypeCode.Int64;
                    break;
                case EDataType.Int32:
                    typeCode = global::System.TypeCode.Int32;
                    break;
                case EDataType.Int16:
                    typeCode = global::System.TypeCode.Int16;
                    break;
                // Int8 maps to Int16, so these values come back as short.
                case EDataType.Int8:
                    typeCode = global::System.TypeCode.Int16;
                    break;
                case EDataType.Bool:
                    typeCode = global::System.TypeCode.Boolean;
                    break;
                case EDataType.Decimal:
                    typeCode = global::System.TypeCode.Decimal;
                    break;
                // Numeric maps to Int32, so the value must be a whole number in Int32 range; "3.5"
                // makes Convert.ChangeType throw FormatException.
                case EDataType.Numeric:
                    typeCode = global::System.TypeCode.Int32;
                    break;
                case EDataType.Money:
                    typeCode = global::System.TypeCode.Decimal;
                    break;
                case EDataType.Float:
                    typeCode = global::System.TypeCode.Single;
                    break;
                case EDataType.Real:
                    typeCode = global::System.TypeCode.Double;
                    break;
                case EDataType.Datetime:
                    typeCode = global::System.TypeCode.DateTime;
                    break;
                case EDataType.DateTime:
                    typeCode = global::System.TypeCode.DateTime;
                    break;
                case EDataType.Char:
                    typeCode = global::System.TypeCode.Char;
                    break;
                case EDataType.String:
                    typeCode = global::System.TypeCode.String;
                    break;
                case EDataType.Memo:
                    typeCode = global::System.TypeCode.String;
                    break;
                case EDataType.Multioption:
                    typeCode = global::System.TypeCode.String;
                    break;
                case EDataType.OptionMultiple:
                    typeCode = global::System.TypeCode.String;
                    break;
                case EDataType.Image:
                    typeCode = global::System.TypeCode.String;
                    break;
                case EDataType.File:
                    typeCode = global::System.TypeCode.String;
                    break;
                // OracleNumber maps to Int64.
                case EDataType.OracleNumber:
                    typeCode = global::System.TypeCode.Int64;
                    break;
                default:
                    typeCode = global::System.TypeCode.String;
                    break;
            }

            return typeCode;
        }

        private global::System.TypeCode GetTypeCode(string type)
        {
            global::System.TypeCode typeCode;
            // Calling ToUpper on a null type name throws NullReferenceException, so a name is
            // required.
            switch (type.ToUpper())
            {
                case "BIGINT":
                    typeCode = global::System.TypeCode.Int64;
                    break;
                case "INT":
                    typeCode = global::System.TypeCode.Int32;
                    break;
                case "SMALLINT":
                    typeCode = global::System.TypeCode.Int16;
                    break;
                case "TINYINT":
                    typeCode = global::System.TypeCode.Int16;
                    break;
                case "BOOLEAN":
                    typeCode = global::System.TypeCode.Boolean;
                    break;
                case "DECIMAL":
                    typeCode = global::System.TypeCode.Decimal;
                    break;
                case "NUMERIC":
                    typeCode = global::System.TypeCode.Int32;
                    break;
                case "MONEY":
                    typeCode = global::System.TypeCode.Decimal;
                    break;
                case "FLOAT":
                    typeCode = global::System.TypeCode.Single;
                    break;
                case "REAL":
                    typeCode = global::System.TypeCode.Double;
                    break;
                // DATETIME maps to String while SMALLDATETIME maps to DateTime, so DATETIME values
                // keep their string form.
                case "DATETIME":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "SMALLDATETIME":
                    typeCode = global::System.TypeCode.DateTime;
                    break;
                case "CHAR":
                    typeCode = global::System.TypeCode.Char;
                    break;
                case "VARCHAR":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "TEXT":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "NVARCHAR":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "NCHAR":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "NTEXT":
                    typeCode = global::System.TypeCode.String;
                    break;
                case "ORACLENUMBER":
                    typeCode = global::System.TypeCode.Int64;
                    break;
                    
                default:
                    typeCode = global::System.TypeCode.String;
                    break;
            }

            return typeCode;
        }

        /// <summary>
        /// An empty value is replaced by null only for string codes, and Convert.ChangeType then
        /// returns null for TypeCode.String. For any other code an empty string reaches
        /// Convert.ChangeType and throws FormatException.
        /// </summary>
        private object EvalutateString(global::System.TypeCode type, object value)
        {
            if (type == global::System.TypeCode.String && string.IsNullOrEmpty(value.ToString()))
                return null;
            return value;
        }

        private object GetValue(object valueField, global::System.TypeCode type)
        {
            // Example: GetValue("", "varchar") gives null, and GetValue("1", "tinyint") gives the
            // short 1.
            return global::System.Convert.ChangeType(EvalutateString(type, valueField), type);
        }
    }
}
