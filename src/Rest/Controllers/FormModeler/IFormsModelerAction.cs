using PrivaTo.Rest.Controllers.FormModeler.Model;

namespace PrivaTo.Rest.Controllers.FormModeler
{
    /// <summary>
    /// An interface for Forms Modeler Actions
    /// </summary>
    public interface IFormsModelerAction
    {
        /// <summary>
        /// Handles the logic requested for the controller
        /// </summary>
        /// <param name="args">parameters for the execution handled in BasRequest</param>
        /// <returns>returns the Basresponse with the proper response</returns>
        BasResponse Execute(BasRequest args);
    }
}
