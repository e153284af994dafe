using PrivaTo.Rest.Controllers.FormModeler.Model;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler
{
    /// <summary>
    /// An interface for Forms Modeler Facade
    /// </summary>
    public interface IFormModelerFacade
    {
        /// <summary>
        /// Handles the logic requested for the controller
        /// </summary>
        /// <param name="request">request parameters </param>
        /// <returns>returns the Basresponse with the proper response</returns>
        BasResponse GetAction(BasRequest request);

        /// <summary>
        /// Handles the logic requested for the controller
        /// </summary>
        /// <param name="requests">request parameters </param>
        /// <returns>returns the Basresponse with the proper response</returns>
        List<BasMltiResponse> GetResources(BasMultiRequest[] requests);
    }
}
