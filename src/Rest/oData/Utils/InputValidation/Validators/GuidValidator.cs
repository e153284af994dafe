using PrireNor.EntityManager;
using System;

namespace PrivaTo.Rest.oData.Utils.InputValidation.Validators
{
    /// <summary>
    /// Guid validator implementation.
    /// Makes basic validation for Guid attributes
    /// </summary>
    internal class GuidValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// Accepts a Guid type argument, a boxed Guid, or text Guid.TryParse accepts, with or
        /// without hyphens or braces. Null fails.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is Guid, we can return early
            if (IsSameType<T, Guid>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, Guid>(t))
            {
                return true;
            }

            // We try to convert the value to the desired type. If the conversion fails we do not allow it to be processed
            return CanBeParsed(t);
        }

        public bool IsValidateAttribute<T>(CAttribute attribute, T valueToValidate)
        {
            return attribute != null && IsValidateValue(valueToValidate);
        }
        
        protected override bool CanBeParsed<T>(T t)
        {
            return Guid.TryParse($"{t}", out var _);
        }
    }
}
