// Stand-in for the missing product library PrireNor.Web.Interfaces.Forms.Model: shared form-data
// definitions (the direction of an ordering).
namespace PrireNor.Web.Interfaces.Forms.Model
{
    public enum OrderDirection
    {
        Asc,
        Desc
    }
}
