// Stand-in for the missing product library PrireNor.BL.AuthorizationNodes: the authorization tree (one
// branch per kind of object: the seed data's applications, processes and entities, and the
// authorization pages) and the permissions of each object, kept and replaced in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using PrireNor.BL.AuthorizationNodes.Model;
using PrireNor.BL.AuthorizationNodes.Model.Permissions;
using Prirenor.Injection.Attributes;
using Prirenor.MD.BusinessEntities.Security;
using Sec = Prirenor.MD.BusinessEntities.Security;

namespace PrireNor.BL.AuthorizationNodes
{
    // The namespace PrireNor.Authorization (PrireNor.Authorization.Services) would hide the type otherwise.
    using Authorization = Prirenor.MD.BusinessEntities.Security.Authorization;

    public partial interface IAuthorizationService
    {
        IEnumerable<Node> GetNodes();

        IEnumerable<Node> GetNodesByParentId(PermissionsType type);

        Sec.Authorization GetAuthorizationByParentId(PermissionsType type, Guid id);

        Sec.Authorization GetAuthorizationByParentId(PermissionsType type, AuthorizationObjectType subType, Guid id);

        void PutAuthorization(PermissionsType type, Guid id, Sec.Authorization authorization);

        void PutAuthorization(PermissionsType type, AuthorizationObjectType subType, Guid id, Sec.Authorization authorization);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthorizationService : IAuthorizationService
    {
        private static readonly ConcurrentDictionary<string, Sec.Authorization> _authorizations = new ConcurrentDictionary<string, Sec.Authorization>();

        /// <summary>A stable GUID for an object that has only a name or number.</summary>
        public static Guid StableGuid(string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private static Guid GuidOf(JObject o, string kind)
        {
            return Guid.TryParse((string)o["guid"], out var guid) ? guid : StableGuid(kind + ":" + (string)o["id"]);
        }

        public IEnumerable<Node> GetNodes()
        {
            return Enum.GetValues(typeof(PermissionsType)).Cast<PermissionsType>().Select(type => new Node
            {
                Id = StableGuid("PermissionsType:" + type),
                Name = type.ToString(),
                DisplayName = type.ToString(),
                Type = type,
                HasChildren = GetNodesByParentId(type).Any()
            }).ToList();
        }

        public IEnumerable<Node> GetNodesByParentId(PermissionsType type)
        {
            var parent = StableGuid("PermissionsType:" + type);
            switch (type)
            {
                case PermissionsType.Applications:
                    return Seed("applications", "Application", type, parent);
                case PermissionsType.Processes:
                    return Seed("processes", "Process", type, parent);
                case PermissionsType.Entities:
                    return Seed("entities", "Entity", type, parent);
                default:
                    return Enum.GetNames(typeof(Prirenor.Metadata.AuthorizationPages)).Select(name => new Node
                    {
                        Id = StableGuid("Page:" + name),
                        Name = name,
                        DisplayName = name,
                        Type = type,
                        ParentId = parent
                    }).ToList();
            }
        }

        private static List<Node> Seed(string key, string kind, PermissionsType type, Guid parent)
        {
            return Stubs.SeedData.Array(key).OfType<JObject>().Select(o => new Node
            {
                Id = GuidOf(o, kind),
                Name = (string)o["name"],
                DisplayName = (string)o["displayName"] ?? (string)o["name"],
                Type = type,
                ParentId = parent
            }).ToList();
        }

        private Node FindNode(PermissionsType type, Guid id)
        {
            var node = GetNodesByParentId(type).FirstOrDefault(n => n.Id == id);
            if (node == null)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    Content = new StringContent("{\"status\":\"error\",\"message\":\"There is no " + type + " object " + id + ".\"}", Encoding.UTF8, "application/json")
                });
            }
            return node;
        }

        private static string Key(PermissionsType type, Guid id) => type + ":" + id;

        private Sec.Authorization Load(PermissionsType type, Guid id)
        {
            var node = FindNode(type, id);
            var stored = _authorizations.GetOrAdd(Key(type, id), _ => new Sec.Authorization { Id = id, ObjectType = type.ToString(), ObjectName = node.Name });
            // A copy, so that callers do not change the stored permissions.
            return JObject.FromObject(stored).ToObject<Sec.Authorization>();
        }

        public Sec.Authorization GetAuthorizationByParentId(PermissionsType type, Guid id)
        {
            return Load(type, id);
        }

        public Sec.Authorization GetAuthorizationByParentId(PermissionsType type, AuthorizationObjectType subType, Guid id)
        {
            var authorization = Load(type, id);
            authorization.Rules = authorization.Rules.Where(r => r.Type == subType).ToList();
            return authorization;
        }

        public void PutAuthorization(PermissionsType type, Guid id, Sec.Authorization authorization)
        {
            var node = FindNode(type, id);
            _authorizations[Key(type, id)] = new Sec.Authorization
            {
                Id = id,
                ObjectType = type.ToString(),
                ObjectName = node.Name,
                Rules = (authorization?.Rules ?? new List<AuthorizationRule>())
                    .GroupBy(r => r.Type).Select(g => new AuthorizationRule { Type = g.Key, Grantees = g.SelectMany(r => r.Grantees ?? new List<AuthorizationGrantee>()).ToList() })
                    .ToList()
            };
        }

        public void PutAuthorization(PermissionsType type, AuthorizationObjectType subType, Guid id, Sec.Authorization authorization)
        {
            var current = Load(type, id);
            current.Rules.RemoveAll(r => r.Type == subType);
            var grantees = (authorization?.Rules ?? new List<AuthorizationRule>())
                .Where(r => r.Type == subType || authorization.Rules.Count == 1)
                .SelectMany(r => r.Grantees ?? new List<AuthorizationGrantee>()).ToList();
            current.Rules.Add(new AuthorizationRule { Type = subType, Grantees = grantees });
            _authorizations[Key(type, id)] = current;
        }
    }
}
