/*
 * Wraps one BasResponse as an element of the multi-request reply list.
 */
namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class BasMltiResponse
    {
        public BasResponse Response { get; set; }
    }
}
