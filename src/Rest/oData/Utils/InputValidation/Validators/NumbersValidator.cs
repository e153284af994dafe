using PrireNor.EntityManager;

namespace PrivaTo.Rest.oData.Utils.InputValidation.Validators
{
    /// <summary>
    /// Validator for bigint data types
    /// </summary>
    public class BigIntValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// The boxed check needs an exact long, so a boxed int falls through to parsing, where "5"
        /// succeeds.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is long, we can return early
            if (IsSameType<T, long>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, long>(t))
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
            // Text outside the long range fails, e.g. "9223372036854775808".
            return long.TryParse($"{t}", out var _);
        }
    }

    /// <summary>
    /// Validator for smallInt data types
    /// </summary>
    public class SmallIntValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// A boxed int is not a short, so it is judged by parsing its text.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is short, we can return early
            if (IsSameType<T, short>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, short>(t))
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
            // The range is -32768 to 32767, so "40000" fails.
            return short.TryParse($"{t}", out var _);
        }
    }

    /// <summary>
    /// Validator for int data types
    /// </summary>
    public class IntValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// A boxed long is not an int, so it is judged by parsing its text.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is int, we can return early
            if (IsSameType<T, int>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, int>(t))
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
            // The default integer style allows no decimal point, so "1.0" fails, and "2147483648"
            // fails as out of range.
            return int.TryParse($"{t}", out var _);
        }
    }

    /// <summary>
    /// Validator for decimal data types : currency and numeric (precision, scale)
    /// </summary>
    public class DecimalValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// Accepts a decimal type argument, a boxed decimal, or parseable text. Null fails.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is decimal, we can return early
            if (IsSameType<T, decimal>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, decimal>(t))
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
            // Parsing uses the current culture, so whether "1,5" or "1.5" passes depends on the
            // server's decimal separator.
            return decimal.TryParse($"{t}", out var _);
        }
    }

    /// <summary>
    /// Validator for float data types
    /// </summary>
    public class FloatValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// A boxed double is not a float, so it is judged by parsing its text.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is float, we can return early
            if (IsSameType<T, float>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, float>(t))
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
            // Parsing uses the current culture. Extra digits are rounded rather than rejected.
            return float.TryParse($"{t}", out var _);
        }
    }

    /// <summary>
    /// Validator for double data types
    /// </summary>
    public class RealValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// A boxed float is not a double, so it is judged by parsing its text.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            // If the type is double, we can return early
            if (IsSameType<T, double>())
            {
                return true;
            }

            // If the value was called as an object, we can resolve with the same logic as before
            if (IsObjectWrapped<T, double>(t))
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
            // Parsing uses the current culture, as for the other numeric validators.
            return double.TryParse($"{t}", out var _);
        }
    }
}
