/*
 * Turns an inbox filter string into an InboxFilterParameters object.
 */
using PrivaTo.Rest.oData.ValueObjects;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IInboxFilterService
    {
        InboxFilterParameters Transform(string filters);
    }
}
