/*
 * Carries one state color string used as an inbox filter parameter.
 */
namespace PrivaTo.Rest.oData.ValueObjects
{
    public class InboxFilterParameters
    {
        public string StateColor { get; set; }
    }
}
