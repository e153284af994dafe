/*
 * Generic boolean checks on a value, either alone or against a CAttribute.
 */
using PrireNor.EntityManager;
namespace PrivaTo.Rest.oData.Utils.InputValidation
{
    public interface ISecurityInputValidator
    {
        bool IsValidateValue<T>(T t);

        bool IsValidateAttribute<T>(CAttribute attribute, T valueToValidate);
    }
}
