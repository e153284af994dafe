// Stand-in for the missing product library PrireNor.Web.Services.Rest.DimensionsHandler.Facade: the
// analysis dimensions (kept in memory, seeded from stubs/seed.json "dimensions") and the entity
// paths of a process they are built on (the process's entity and its attributes, from the metadata).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Entities.Enum;
using PrireNor.Analysis.ClientFacade.PublicServices;
using PrireNor.Defs;
using PrireNor.Defs.WFES;

namespace PrireNor.Web.Services.Rest.DimensionsHandler.Facade
{
    public partial interface IDimensionsHandlerFacade
    {
        /// <summary>The processes dimensions can be defined on.</summary>
        List<CWorkflowClassVO> GetActiveWFClasses();

        List<DimensionModel> GetDimensions(ICredential credential);

        DimensionModel CreateAdministrableDimension(ICredential credential, string name, string displayName, string description, int idWfClass, string entityPath);

        DimensionModel EditDimension(ICredential credential, int idDimension, string name, string displayName, string description, int idWfClass, string entityPath);

        /// <summary>Deletes a dimension; throws when there is none with that id and kind.</summary>
        void DeleteDimension(int idDimension, bool isAdministrable);

        /// <summary>
        /// The children of a node of a process's entity path: with no node type, the process's
        /// entity; with node type "Entity", the attributes of entity idNode.
        /// </summary>
        List<EntityPathNode> EntityPathChildNodesAction(string pathNodeType, int idNode, string nodeDisplayPath, string nodePath, int idWfClass);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class DimensionsHandlerFacade : IDimensionsHandlerFacade
    {
        private readonly object _lock = new object();
        private readonly List<DimensionModel> _dimensions = new List<DimensionModel>();
        private int _nextId = 1;

        public DimensionsHandlerFacade()
        {
            foreach (JObject seed in Stubs.SeedData.Array("dimensions").OfType<JObject>())
            {
                var process = Process((int?)seed["process"] ?? 0);
                var dimension = new DimensionModel
                {
                    Id = (int)seed["id"],
                    Guid = Guid.TryParse((string)seed["guid"], out var g) ? g : Guid.NewGuid(),
                    Name = (string)seed["name"],
                    DisplayName = (string)seed["displayName"] ?? (string)seed["name"],
                    Description = (string)seed["description"] ?? string.Empty,
                    IsAdministrable = (bool?)seed["administrable"] ?? false,
                    CreatorUser = (string)seed["creator"] ?? string.Empty,
                    SrcEntityPath = (string)seed["entityPath"],
                    WfClassId = (int?)seed["process"] ?? 0,
                    WfClassGuid = process != null ? Guid.Parse((string)process["guid"]) : (Guid?)null
                };
                _dimensions.Add(dimension);
                _nextId = Math.Max(_nextId, dimension.Id + 1);
            }
        }

        private static JObject Process(int idWfClass)
        {
            return Stubs.SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == idWfClass);
        }

        private static DimensionModel Copy(DimensionModel d)
        {
            return new DimensionModel
            {
                Id = d.Id, Guid = d.Guid, Name = d.Name, DisplayName = d.DisplayName, Description = d.Description,
                IsAdministrable = d.IsAdministrable, CreatorUser = d.CreatorUser, SrcEntityPath = d.SrcEntityPath,
                WfClassId = d.WfClassId, WfClassGuid = d.WfClassGuid, ErrorMessage = d.ErrorMessage
            };
        }

        public List<CWorkflowClassVO> GetActiveWFClasses()
        {
            return Stubs.SeedData.Array("processes").OfType<JObject>().Select(p => new CWorkflowClassVO
            {
                WorkflowClassId = (int)p["id"],
                WorkflowClassGuid = Guid.Parse((string)p["guid"]),
                Name = (string)p["name"],
                DisplayName = (string)p["displayName"] ?? (string)p["name"],
                IdApplication = (int?)p["application"] ?? 0
            }).ToList();
        }

        public List<DimensionModel> GetDimensions(ICredential credential)
        {
            lock (_lock)
            {
                return _dimensions.Select(Copy).ToList();
            }
        }

        /// <summary>The reason the values can't be stored, or null when they can.</summary>
        private string Validate(int? idDimension, string name, int idWfClass, string entityPath)
        {
            if (string.IsNullOrWhiteSpace(name)) return "The dimension needs a name.";
            if (Process(idWfClass) == null) return "There is no process with id " + idWfClass + ".";
            if (string.IsNullOrWhiteSpace(entityPath)) return "The dimension needs an entity path.";
            if (!PathExists(Process(idWfClass), entityPath)) return "The entity path " + entityPath + " is not in the data model of process " + idWfClass + ".";
            if (_dimensions.Any(d => d.Id != idDimension && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return "A dimension named " + name + " already exists.";
            }
            return null;
        }

        /// <summary>Whether the path (entity name, then attribute names through related entities) starts at the process's entity and exists.</summary>
        private static bool PathExists(JObject process, string entityPath)
        {
            if (!Guid.TryParse((string)process["entity"], out var entityId)) return false;
            var entities = Stubs.MetadataStore.All<Entity>();
            var entity = entities.FirstOrDefault(e => e.Id == entityId);
            var parts = entityPath.Split('.');
            if (entity == null || parts[0] != entity.Name) return false;
            for (int i = 1; i < parts.Length; i++)
            {
                if (entity == null) return false;
                var attribute = Stubs.MetadataStore.Children<Attrib>(entity.Id.Value).FirstOrDefault(a => a.Name == parts[i]);
                if (attribute == null) return false;
                entity = attribute.RelatedEntity.HasValue ? entities.FirstOrDefault(e => e.Id == attribute.RelatedEntity) : null;
            }
            return true;
        }

        public DimensionModel CreateAdministrableDimension(ICredential credential, string name, string displayName, string description, int idWfClass, string entityPath)
        {
            lock (_lock)
            {
                var error = Validate(null, name, idWfClass, entityPath);
                if (error != null) return new DimensionModel { ErrorMessage = error };
                var dimension = new DimensionModel
                {
                    Id = _nextId++,
                    Guid = Guid.NewGuid(),
                    Name = name,
                    DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName,
                    Description = description ?? string.Empty,
                    IsAdministrable = true,
                    CreatorUser = credential?.UserName ?? string.Empty,
                    SrcEntityPath = entityPath,
                    WfClassId = idWfClass,
                    WfClassGuid = Guid.Parse((string)Process(idWfClass)["guid"])
                };
                _dimensions.Add(dimension);
                return Copy(dimension);
            }
        }

        public DimensionModel EditDimension(ICredential credential, int idDimension, string name, string displayName, string description, int idWfClass, string entityPath)
        {
            lock (_lock)
            {
                var dimension = _dimensions.FirstOrDefault(d => d.Id == idDimension);
                if (dimension == null) return new DimensionModel { ErrorMessage = "There is no dimension with id " + idDimension + "." };
                var error = Validate(idDimension, name, idWfClass, entityPath);
                if (error != null) return new DimensionModel { ErrorMessage = error };
                dimension.Name = name;
                dimension.DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName;
                dimension.Description = description ?? string.Empty;
                dimension.WfClassId = idWfClass;
                dimension.WfClassGuid = Guid.Parse((string)Process(idWfClass)["guid"]);
                dimension.SrcEntityPath = entityPath;
                return Copy(dimension);
            }
        }

        public void DeleteDimension(int idDimension, bool isAdministrable)
        {
            lock (_lock)
            {
                var dimension = _dimensions.FirstOrDefault(d => d.Id == idDimension && d.IsAdministrable == isAdministrable);
                if (dimension == null)
                {
                    throw new KeyNotFoundException("There is no " + (isAdministrable ? "administrable " : string.Empty) + "dimension with id " + idDimension);
                }
                _dimensions.Remove(dimension);
            }
        }

        public List<EntityPathNode> EntityPathChildNodesAction(string pathNodeType, int idNode, string nodeDisplayPath, string nodePath, int idWfClass)
        {
            var nodes = new List<EntityPathNode>();
            var process = Process(idWfClass);
            if (process == null) return nodes;
            var entities = Stubs.MetadataStore.All<Entity>();
            if (string.IsNullOrEmpty(pathNodeType) || idNode < 0)
            {
                if (!Guid.TryParse((string)process["entity"], out var entityId)) return nodes;
                var entity = entities.FirstOrDefault(e => e.Id == entityId);
                if (entity == null) return nodes;
                var root = EntityNode(entity, string.Empty, string.Empty);
                root.Children.AddRange(AttributeNodes(entity, root.NodeDisplayPath, root.NodePath, entities));
                nodes.Add(root);
            }
            else if (string.Equals(pathNodeType, "Entity", StringComparison.OrdinalIgnoreCase))
            {
                var entity = entities.FirstOrDefault(e => e.IdEntity == idNode);
                if (entity != null)
                {
                    nodes.AddRange(AttributeNodes(entity, nodeDisplayPath, nodePath, entities));
                }
            }
            return nodes;
        }

        private static string Join(string parent, string child)
        {
            return string.IsNullOrEmpty(parent) ? child : parent + "." + child;
        }

        private static EntityPathNode EntityNode(Entity entity, string displayPath, string path)
        {
            return new EntityPathNode
            {
                NodeTitle = entity.DisplayName,
                IdNode = entity.IdEntity,
                NodeDisplayPath = Join(displayPath, entity.DisplayName),
                NodeType = "Entity",
                NodePath = Join(path, entity.Name)
            };
        }

        private static IEnumerable<EntityPathNode> AttributeNodes(Entity entity, string displayPath, string path, List<Entity> entities)
        {
            var attributes = Stubs.MetadataStore.Children<Attrib>(entity.Id.Value);
            for (int i = 0; i < attributes.Count; i++)
            {
                var attribute = attributes[i];
                var related = attribute.RelatedEntity.HasValue ? entities.FirstOrDefault(e => e.Id == attribute.RelatedEntity) : null;
                if (related != null)
                {
                    var node = EntityNode(related, displayPath, path);
                    node.NodeTitle = attribute.DisplayName;
                    node.NodeDisplayPath = Join(displayPath, attribute.DisplayName);
                    node.NodePath = Join(path, attribute.Name);
                    yield return node;
                }
                else
                {
                    yield return new EntityPathNode
                    {
                        NodeTitle = attribute.DisplayName,
                        IdNode = i + 1,
                        NodeDisplayPath = Join(displayPath, attribute.DisplayName),
                        NodeType = "Attribute",
                        NodePath = Join(path, attribute.Name)
                    };
                }
            }
        }
    }
}
