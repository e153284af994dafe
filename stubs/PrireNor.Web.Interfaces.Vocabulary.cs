// Stand-in for the missing product library PrireNor.Web.Interfaces.Vocabulary: the business vocabularies
// of the processes (seed.json "vocabularies": each belongs to a process by its int id and holds named
// definitions), browsed by application and process and edited in memory.
namespace PrireNor.Web.Interfaces.Vocabulary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Authorization.Services;
    using PrireNor.Defs;
    using PrireNor.Defs.Authorization;
    using PrireNor.Web.Interfaces.Vocabulary.Model;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata;
    using Prirenor.Metadata.Authorization;

    public partial interface IVocabularyFacade
    {
        /// <summary>The applications (with the processes that have vocabularies) that the user may see.</summary>
        VocabularyApplicationsVO GetAllApplicationsNode(ICredential credential);

        /// <summary>The processes of an application, each with its vocabularies.</summary>
        List<VocabularyProcessesVO> GetProcessesByApplications(Guid application, ICredential credential);

        /// <summary>A vocabulary with its definitions.</summary>
        VocabularyDefinitionsVO GetDefinitionsByVocabulary(Guid idVocabulary, ICredential credential);

        /// <summary>Sets a definition's value; false when the user may not edit process definitions.</summary>
        bool UpdateDefinitionAction(Guid idVocabulary, Guid idDefinition, string value, ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class VocabularyFacade : IVocabularyFacade
    {
        private static readonly object Sync = new object();
        private static List<JObject> _vocabularies;

        private readonly IBLAuthorization _authorization;
        private readonly IWebAppAuthorizationManager _authorizationManager;
        private readonly IAuthorizationPagesService _pages;

        public VocabularyFacade(IBLAuthorization authorization, IWebAppAuthorizationManager authorizationManager, IAuthorizationPagesService pages)
        {
            _authorization = authorization;
            _authorizationManager = authorizationManager;
            _pages = pages;
        }

        /// <summary>The vocabularies, copied once from the seed data (edits stay in memory).</summary>
        private static List<JObject> Vocabularies()
        {
            lock (Sync)
            {
                return _vocabularies ?? (_vocabularies = Stubs.SeedData.Array("vocabularies").OfType<JObject>().Select(v => (JObject)v.DeepClone()).ToList());
            }
        }

        private static Guid ApplicationGuid(int id) => Stubs.ProcessEngine.StableGuid("application", id);

        private static VocabularyVO ToVocabulary(JObject vocabulary) => new VocabularyVO
        {
            Id = Guid.Parse((string)vocabulary["guid"]),
            Name = (string)vocabulary["name"]
        };

        private List<JObject> VisibleApplications(ICredential credential)
        {
            if (credential == null || credential.UserId <= 0) return new List<JObject>();
            return Stubs.SeedData.Array("applications").OfType<JObject>()
                .Where(a => _authorization.HasAccessToApplication(credential, ApplicationGuid((int)a["id"]))).ToList();
        }

        private List<VocabularyProcessesVO> Processes(JObject application)
        {
            var vocabularies = Vocabularies();
            return Stubs.ProcessEngine.Processes().Where(p => p.ApplicationId == (int)application["id"])
                .Select(p => new VocabularyProcessesVO
                {
                    Id = p.Guid,
                    Name = p.Name,
                    DisplayName = p.DisplayName,
                    Vocabularies = vocabularies.Where(v => (int?)v["process"] == p.Id).Select(ToVocabulary).ToList()
                }).ToList();
        }

        public VocabularyApplicationsVO GetAllApplicationsNode(ICredential credential)
        {
            return new VocabularyApplicationsVO
            {
                Applications = VisibleApplications(credential).Select(a => new VocabularyApplicationVO
                {
                    Id = ApplicationGuid((int)a["id"]),
                    Name = (string)a["name"],
                    DisplayName = (string)a["displayName"] ?? (string)a["name"],
                    Processes = Processes(a).Where(p => p.Vocabularies.Count > 0).ToList()
                }).ToList()
            };
        }

        public List<VocabularyProcessesVO> GetProcessesByApplications(Guid application, ICredential credential)
        {
            var app = VisibleApplications(credential).FirstOrDefault(a => ApplicationGuid((int)a["id"]) == application);
            return app == null ? new List<VocabularyProcessesVO>() : Processes(app);
        }

        public VocabularyDefinitionsVO GetDefinitionsByVocabulary(Guid idVocabulary, ICredential credential)
        {
            var vocabulary = Vocabularies().FirstOrDefault(v => Guid.Parse((string)v["guid"]) == idVocabulary)
                             ?? throw new KeyNotFoundException("The vocabulary " + idVocabulary + " does not exist.");
            var process = Stubs.ProcessEngine.FindProcess((int)vocabulary["process"]);
            if (process == null || !_authorization.HasAccessToApplication(credential, ApplicationGuid(process.ApplicationId)))
            {
                throw new UnauthorizedAccessException("The user may not see the vocabulary " + idVocabulary + ".");
            }
            lock (Sync)
            {
                return new VocabularyDefinitionsVO
                {
                    Id = idVocabulary,
                    Name = (string)vocabulary["name"],
                    ProcessId = process.Guid,
                    Definitions = (vocabulary["definitions"] as JArray ?? new JArray()).OfType<JObject>().Select(d => new VocabularyDefinitionVO
                    {
                        Id = Guid.Parse((string)d["guid"]),
                        Name = (string)d["name"],
                        Value = (string)d["value"]
                    }).ToList()
                };
            }
        }

        public bool UpdateDefinitionAction(Guid idVocabulary, Guid idDefinition, string value, ICredential credential)
        {
            var granted = _authorizationManager.IsPermissionGranted(AuthorizationObjectType.Page, _pages.GetGuidPageBy(AuthorizationPages.Processes),
                AuthorizationPermissionType.Execute, credential);
            if (granted != AuthorizationJsonPermissionStatus.ACCEPTED && granted != AuthorizationJsonPermissionStatus.Allowed)
            {
                return false;
            }
            lock (Sync)
            {
                var vocabulary = Vocabularies().FirstOrDefault(v => Guid.Parse((string)v["guid"]) == idVocabulary)
                                 ?? throw new KeyNotFoundException("The vocabulary " + idVocabulary + " does not exist.");
                var definition = (vocabulary["definitions"] as JArray ?? new JArray()).OfType<JObject>()
                                 .FirstOrDefault(d => Guid.Parse((string)d["guid"]) == idDefinition)
                                 ?? throw new KeyNotFoundException("The definition " + idDefinition + " does not exist in the vocabulary " + idVocabulary + ".");
                definition["value"] = value;
                return true;
            }
        }
    }
}

namespace PrireNor.Web.Interfaces.Vocabulary.Model
{
    using System;
    using System.Collections.Generic;

    public partial class VocabularyApplicationsVO
    {
        public List<VocabularyApplicationVO> Applications { get; set; } = new List<VocabularyApplicationVO>();
    }

    public partial class VocabularyApplicationVO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public List<VocabularyProcessesVO> Processes { get; set; } = new List<VocabularyProcessesVO>();
    }

    public partial class VocabularyProcessesVO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public List<VocabularyVO> Vocabularies { get; set; } = new List<VocabularyVO>();
    }

    public partial class VocabularyVO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class VocabularyDefinitionsVO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid ProcessId { get; set; }
        public List<VocabularyDefinitionVO> Definitions { get; set; } = new List<VocabularyDefinitionVO>();
    }

    public partial class VocabularyDefinitionVO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
