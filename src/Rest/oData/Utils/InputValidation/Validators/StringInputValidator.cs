/*
 * Checks string-like input against a CAttribute. The value's text must fit MaxLength when one is
 * set. When the attribute has a RelatedEntity, the text also must not start with a single quote
 * and may hold only characters from an allowed set. IsValidateValue only rejects null.
 */
using System.Text.RegularExpressions;
using PrireNor.EntityManager;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;

namespace PrivaTo.Rest.oData.Utils.InputValidation.Validators
{
    /// <summary>
    /// String validator implementation.
    /// Makes basic validation for strings to avoid SQL Injection
    /// </summary>
    internal class StringInputValidator : ISecurityInputValidator
    {
        public bool IsValidateAttribute<T>(CAttribute attribute, T valueToValidate)
        {
            if (valueToValidate == null || attribute == null)
            {
                return false;
            }

            var text = $"{valueToValidate}";
            var hasMaxLength = HasCorrectSize(attribute, text);

            if (HasRelatedEntity(attribute))
            {
                return hasMaxLength && !HasInvalidCharacters(text);
            }

            return hasMaxLength;
        }

        private static bool HasRelatedEntity(CAttribute attribute)
        {
            return attribute.RelatedEntity != null;
        }

        public bool IsValidateValue<T>(T t) => t != null;

        /// <summary>
        /// Each allowed character gives one single-character match, so the count falls short of the
        /// length exactly when some character lies outside the set. An empty string passes.
        /// </summary>
        private static bool HasInvalidCharacters(string value)
        {
            if (value == null)
            {
                return false;
            }

            // A leading single quote makes the value invalid whatever follows: "'abc" fails, while
            // "abc'" is judged by the allowed set.
            if (IsJustQuotes(value))
            {
                return true;
            }

            // Allowed special characters
            return Regex.Matches(
                    value ?? "",
                    @"[\wáéíóúÁÉÍÓÚñÑ@\""¿?¡!$%&\(\)\+\-\*/\.\:;,=<>#' ]",
                    RegexOptions.Singleline).Count != value.Length;
        }

        private static bool IsJustQuotes(string value)
        {
            if (!value.StartsWith("'"))
            {
                return Regex.Matches(
                        value ?? "",
                        @"^[']+$",
                        RegexOptions.Singleline).Count == 1;
            }
            return true;
        }

        private static bool HasCorrectSize(CAttribute attribute, string attributeValue)
        {
            // A MaxLength of zero or less means no limit. With MaxLength 5, "abcde" passes and
            // "abcdef" fails.
            return !HasDefinedMaxLength(attribute) || !(attributeValue.Length > attribute.MaxLength);
        }

        private static bool HasDefinedMaxLength(CAttribute attribute)
        {
            return attribute.MaxLength > 0;
        }
    }
}
