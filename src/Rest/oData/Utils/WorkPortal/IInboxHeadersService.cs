using PrireNor.Defs;
using Newtonsoft.Json.Linq;
using System;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    /// <summary>
    /// The processId is optional and defaults to null. GetHeadersDefault takes no process and
    /// serves as the fallback when custom columns give no response.
    /// </summary>
    public interface IInboxHeadersService
    {
        /// <summary>
        /// Get headers to be showed in a workportal.
        /// </summary>
        /// <param name="credential">User credential.</param>
        /// <param name="processId">Guid proxcess wich you wants get headers.</param>
        /// <returns></returns>
        JArray GetHeaders(ICredential credential, Guid? processId = null);

        /// <summary>
        /// Get the headers when the CustomColumns service couldn't return a response.
        /// </summary>
        /// <param name="credential">User credential.</param>
        /// <returns></returns>
        JArray GetHeadersDefault(ICredential credential);
    }
}
