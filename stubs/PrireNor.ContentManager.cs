// Stand-in for the missing product library PrireNor.ContentManager: the metadata of an ECM repository
// (its repositories and folders). No connection is opened: the repositories are those of
// stubs/seed.json ("ecmRepositories"), reached by their url, user and password; any other url or
// credential fails as an unreachable server would (WebException).
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace PrireNor.ContentManager
{
    public partial class CECMIdValueTO
    {
        public CECMIdValueTO()
        {
        }

        public CECMIdValueTO(string id, string value)
        {
            Id = id;
            Value = value;
        }

        public string Id { get; set; }
        public string Value { get; set; }
    }

    public partial class CECMMetadata
    {
        private readonly JObject[] _repositories;
        private readonly string _repositoryId;

        public CECMMetadata(string url, string user, string password, bool useDefaultCredentials)
            : this(url, user, password, null, useDefaultCredentials)
        {
        }

        public CECMMetadata(string url, string user, string password, string repositoryId, bool useDefaultCredentials)
        {
            var uri = new Uri(url);
            _repositories = Stubs.SeedData.Array("ecmRepositories").OfType<JObject>()
                .Where(r => Uri.Compare(new Uri((string)r["url"]), uri, UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0)
                .ToArray();
            if (_repositories.Length == 0)
            {
                throw new WebException("The ECM server " + url + " could not be reached.", WebExceptionStatus.NameResolutionFailure);
            }
            if (!useDefaultCredentials && !_repositories.Any(r => (string)r["user"] == user && (string)r["password"] == password))
            {
                throw new WebException("The ECM server refused the credentials.", WebExceptionStatus.ProtocolError);
            }
            _repositoryId = repositoryId;
        }

        public CECMIdValueTO[] GetRepositories()
        {
            return _repositories.Select(r => new CECMIdValueTO((string)r["id"], (string)r["name"])).ToArray();
        }

        /// <summary>The folders under a folder (its external id), or the repository's top folders when null or empty.</summary>
        public CECMIdValueTO[] GetFolder(string folderExternalId)
        {
            var repository = _repositories.FirstOrDefault(r => string.Equals((string)r["id"], _repositoryId, StringComparison.OrdinalIgnoreCase));
            if (repository == null)
            {
                throw new WebException("The ECM repository " + _repositoryId + " does not exist.", WebExceptionStatus.ProtocolError);
            }
            return (repository["folders"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(f => string.IsNullOrEmpty(folderExternalId) ? f["parent"] == null : (string)f["parent"] == folderExternalId)
                .Select(f => new CECMIdValueTO((string)f["id"], (string)f["name"])).ToArray();
        }
    }
}
