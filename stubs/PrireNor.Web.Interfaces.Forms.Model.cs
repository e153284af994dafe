// Stand-in for the missing product library PrireNor.Web.Interfaces.Forms.Model: shared form-data
// definitions (the direction of an ordering; a query parameter: xpath, value, comparison, order).
namespace PrireNor.Web.Interfaces.Forms.Model
{
    public enum OrderDirection
    {
        Asc,
        Desc,
        asc = Asc,
        desc = Desc
    }
}

namespace PrireNor.Web.Interfaces.Forms.Model
{
    /// <summary>A query parameter (an xpath with an order or a value).</summary>
    public partial class ParameterVo
    {
    }
}

namespace PrireNor.Web.Interfaces.Forms.Model
{
    /// <summary>How a parameter's value is compared: the exact kinds (Exact, Equal, Eq) for equality, the
    /// others look for the text.</summary>
    public enum ComparisonType
    {
        None = 0,
        Auto = 1,
        Exact = 2,
        Equal = 3,
        Eq = 4,
        Contains = 5,
        ContainsMask = 6,
        Approx = 7
    }

    public partial class ParameterVo
    {
        public string Xpath { get; set; }
        public object Value { get; set; }
        public ComparisonType SearchType { get; set; }
        public OrderDirection OrderType { get; set; }
    }
}
