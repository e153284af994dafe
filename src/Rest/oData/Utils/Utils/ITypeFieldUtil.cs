/*
 * Converts a field value to an object according to a type given as an EDataType or a string.
 */
using Prirenor.DA.Defs;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    public interface ITypeFieldUtil
    {
        object GetValue(object valueField, EDataType type);

        object GetValue(object valueField, string type);
    }

}
