// Stand-in for the missing product library PrireNor.Web.Interfaces.CaseSummary.Model: the case summary
// document. Plain data.
namespace PrireNor.Web.Interfaces.CaseSummary.Model
{
    public partial class CaseSummaryResponse
    {
        public byte[] CaseSummaryFile { get; set; }
        public string FileName { get; set; }
    }
}
