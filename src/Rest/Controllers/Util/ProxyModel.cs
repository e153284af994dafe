/*
 * Holds the connection settings that UtilController deserializes from request JSON for proxy
 * generation and repository browsing.
 */
using System;

namespace PrivaTo.Rest.Controllers.Util
{
    public class ProxyModel
    {
        public string Url { get; set; } = "";
        public string User { get; set; } = "";
        public string Pwd { get; set; } = "";
        public string Domain { get; set; } = "";
        public string FolderExternalId { get; set; }
        public Guid? RepositoryExternalId { get; set; }
    }
}
