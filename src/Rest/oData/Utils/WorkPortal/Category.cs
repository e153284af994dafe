/*
 * Internal enum; the @ prefix lets the C# keyword case serve as a member name beside workitem.
 */
namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    enum Category
    {
        @case,
        workitem
    }
}
