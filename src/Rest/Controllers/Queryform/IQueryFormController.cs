/*
 * Contract for a controller that returns all stored query forms as JSON content.
 */
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.Queryform
{
    public interface IQueryFormController
    {
        JsonContent GetAllStoredQueryForms();
    }
}
