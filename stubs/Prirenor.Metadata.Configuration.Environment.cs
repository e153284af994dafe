// Stand-in for the missing product library Prirenor.Metadata.Configuration.Environment: the environments of
// the project (development, test, production) with their parameters, as metadata objects (seeded from the
// seed data's "environments").
using System;
using System.Collections.Generic;
using PrireNor.Defs;

namespace Prirenor.Metadata.Configuration.Environment
{
    public partial class EnvironmentParams
    {
        public string SmtpServer { get; set; }

        public string SmtpSender { get; set; }
    }

    public partial class Environment
    {
        public EnvironmentType EnvironmentName { get; set; }

        public EnvironmentParams Params { get; set; } = new EnvironmentParams();
    }

    /// <summary>The metadata object holding the project's environments.</summary>
    public partial class EnvironmentObject
    {
        public Guid Id { get; set; }

        public List<Environment> Environments { get; set; } = new List<Environment>();
    }
}

namespace Prirenor.Metadata.Configuration.Environment
{
    public partial class EnvironmentParams
    {
        /// <summary>The largest file that may be uploaded, in bytes.</summary>
        public int UploadMaxFileSize { get; set; } = 10 * 1024 * 1024;
    }
}
