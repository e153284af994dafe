using System.Net.Http.Formatting;

namespace PrivaTo.Rest.Controllers.ControllerUtil
{
    /// <summary>
    /// formData.GetFormValue&lt;T&gt;(key, isRequired, defaultValue): the extension form of
    /// WebApiUtil.GetFormValue that CasesRestController (and other controllers) call.
    /// </summary>
    internal static class FormDataCollectionExtensions
    {
        public static T GetFormValue<T>(this FormDataCollection formData, string key, bool isRequired = true, T defaultValue = default(T))
        {
            return WebApiUtil.GetFormValue(formData, key, isRequired, defaultValue);
        }
    }
}
