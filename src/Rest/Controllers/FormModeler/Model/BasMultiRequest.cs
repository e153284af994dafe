/*
 * Wraps one BasRequest as an element of a multi-request body.
 */
namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class BasMultiRequest
    {
        public BasRequest request { get; set; }
    }
}
