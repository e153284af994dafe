/*
 * Reads one posted form field by key and converts it to the requested type, as the alarm endpoints
 * do for their ids and modes. String targets are first checked for script tags, then the value
 * goes through enum parsing or the type's TypeDescriptor converter.
 */
using System;
using System.Net;
using System.Web;
using System.ComponentModel;
using System.Net.Http.Formatting;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.ControllerUtil
{
    static class WebApiUtil
    {
        /// <summary>
        /// A missing key gives the default value when required is false and 400 when it is true;
        /// a null formData is treated as missing.
        /// </summary>
        public static T GetFormValue<T>(this FormDataCollection formData, string key, bool required = true, T defaultValue = default(T))
        {
            // Stays the default when the key or the form is absent; for example, a missing
            // alarmTime with default -1 returns -1.
            T value = defaultValue;
            string formValue = null;
            if (formData != null)
            {
                formValue = formData.Get(key);
                try
                {
                    if (formValue != null)
                    {
                        if (typeof(T) == typeof(string))
                        {
                            if (formValue.ToLower().Contains("<script>") || formValue.ToLower().Contains("</script>"))
                            {
                                throw new Exception(HttpUtility.HtmlEncode(formValue).ToString());
                            }
                        }

                        if (IsEnum<T>())
                        {
                            // Only nullable enums take this path, since the enum type comes from
                            // Nullable; a plain enum T uses its TypeDescriptor converter.
                            value = (T)Enum.Parse(Nullable.GetUnderlyingType(typeof(T)), formValue);
                        }
                        else
                        {
                            value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(formValue);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Script-tag and conversion failures alike come out as
                    // ExecutionEngineException carrying the HTML-encoded message.
                    throw new ExecutionEngineException(HttpUtility.HtmlEncode(ex.Message));
                }
            }

            // Only an absent key or null form with required true gives 400; a present value passes
            // this check.
            if (required && formValue == null)
            {
                throw new System.Web.Http.HttpResponseException(System.Net.HttpStatusCode.BadRequest);
            }

            return value;
        }

        private static bool IsEnum<T>()
        {
            var nullType = Nullable.GetUnderlyingType(typeof(T));
            return nullType != null && nullType.IsEnum;
        }
    }
}
