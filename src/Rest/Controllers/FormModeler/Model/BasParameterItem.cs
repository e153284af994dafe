/*
 * A string key-value pair used for request and response parameters.
 */
namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class BasParameterItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
