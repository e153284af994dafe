// Stand-in for the missing product library PrireNor.Web.Interfaces.Authorization.Enums: the kinds of
// operation a case authorization is asked for.
namespace PrireNor.Web.Interfaces.Authorization.Enums
{
    public enum CaseOperation
    {
        Read,
        Start,
        Reassign,
        Abort
    }
}
