// Stand-in for the missing product library PrireNor.WFES.Query: the kinds of query the query engine
// runs (plain entity data, cases, inbox...).
namespace PrireNor.WFES.Query
{
    public enum EQueryClass
    {
        Normal = 0,
        Default = 1,
        Cases = 2,
        Inbox = 3,
        ByActivity = 4,
        ByCase = 5,
        ByTask = 6
    }
}

namespace PrireNor.WFES.Query
{
    using System.Globalization;

    /// <summary>The culture a query formats its values with.</summary>
    public partial class CultureInformation
    {
        public CultureInformation(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public static CultureInformation InvariantCulture() => new CultureInformation(CultureInfo.InvariantCulture);

        /// <summary>The culture of the running thread.</summary>
        public static CultureInformation CurrentCulture() => new CultureInformation(CultureInfo.CurrentCulture);
    }
}
