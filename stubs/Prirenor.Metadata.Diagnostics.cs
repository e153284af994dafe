// Stand-in for the missing product library Prirenor.Metadata.Diagnostics: the diagnostics' metadata
// records.
namespace Prirenor.Metadata.Diagnostics
{
    public partial class CollectorThresholds
    {
        public string Content { get; set; }
    }
}
