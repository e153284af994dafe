using PrireNor.EntityManager;
using System;

namespace PrivaTo.Rest.oData.Utils.InputValidation.Validators
{
    /// <summary>
    /// File validator implementation.
    /// Makes basic string validation for file attributes
    /// </summary>
    internal class FileInputValidator : InputValidatorBase, ISecurityInputValidator
    {
        /// <summary>
        /// Null is invalid. A string whose length is not a multiple of 4 is rejected without
        /// decoding. An empty string decodes to zero bytes and passes.
        /// </summary>
        public bool IsValidateValue<T>(T t)
        {
            try
            {
                // the value could be null, in this case it's not valid
                if (t != null)
                {
                    var arrayToTest = t.ToString();

                    // if the lenth is multiple of 4, the string may be a valid base 64 string
                    if ((arrayToTest.Length % 4) == 0)
                    {
                        // we try to convert from base64, if it's impossible, the value is not valid
                        Convert.FromBase64String(arrayToTest);
                        return true;
                    }    
                }
            }
            catch
            {
                // A decode failure such as a FormatException is reported as invalid, not thrown.
                return false;
            }
            return false;
        }

        public bool IsValidateAttribute<T>(CAttribute attribute, T valueToValidate)
        {
            return attribute != null && IsValidateValue(valueToValidate);
        }
    }
}
