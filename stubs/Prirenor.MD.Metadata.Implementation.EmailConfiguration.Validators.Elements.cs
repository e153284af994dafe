// Stand-in for the missing product library Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements:
// the outcome of checking an email configuration.
using System.Collections.Generic;

namespace Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements
{
    public partial class EmailConfigurationValidationResult
    {
        public bool IsValid => Errors.Count == 0;

        public List<string> Errors { get; } = new List<string>();
    }
}
