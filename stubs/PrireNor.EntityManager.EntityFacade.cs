// Stand-in for the missing product library PrireNor.EntityManager.EntityFacade: the stakeholder
// manager (which stakeholders of which entities a user is associated with), from the seed data's
// "stakeholders".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.EntityManager.EntityFacade
{
    /// <summary>A user's association with a stakeholder.</summary>
    public partial class StakeHolderAssociation
    {
        public int IdUser { get; set; }
        public int IdStakeHolder { get; set; }
        public string Name { get; set; }
        public Guid GuidEntity { get; set; }
        public bool Disabled { get; set; }
    }

    public partial interface IStakeHoldeManager
    {
        IEnumerable<StakeHolderAssociation> GetStakeHolderAssociatedUser(int idUser);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class StakeHoldeManager : IStakeHoldeManager
    {
        public IEnumerable<StakeHolderAssociation> GetStakeHolderAssociatedUser(int idUser)
        {
            return Stubs.SeedData.Array("stakeholders").OfType<JObject>()
                .Where(s => (s["users"] as JArray ?? new JArray()).Any(u => (int)u == idUser))
                .Select(s => new StakeHolderAssociation
                {
                    IdUser = idUser,
                    IdStakeHolder = (int)s["id"],
                    Name = (string)s["name"],
                    GuidEntity = Guid.Parse((string)s["entity"]),
                    Disabled = (s["disabledUsers"] as JArray ?? new JArray()).Any(u => (int)u == idUser)
                })
                .ToList();
        }
    }
}

namespace PrireNor.EntityManager.EntityFacade
{
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs.EntityManager.Entities;
    using Prirenor.Injection.Attributes;

    public partial interface IStakeHolderFacade
    {
        /// <summary>The user's stakeholders (seed "stakeholders") that are not disabled for him.</summary>
        IEnumerable<StakeholderAssociatedUser> GetStakeHolderAssociatedUser(int idUser);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class StakeHolderFacade : IStakeHolderFacade
    {
        public IEnumerable<StakeholderAssociatedUser> GetStakeHolderAssociatedUser(int idUser)
        {
            return new StakeHoldeManager().GetStakeHolderAssociatedUser(idUser).Where(s => !s.Disabled)
                .Select(s => new StakeholderAssociatedUser
                {
                    IdUser = s.IdUser,
                    IdStakeHolder = s.IdStakeHolder,
                    Name = s.Name,
                    GuidEntity = s.GuidEntity,
                    IdEntity = PrireNor.WFES.ProcessEngine.ProcessEngineManager.EntityIdOf(s.GuidEntity),
                    Disabled = s.Disabled
                }).ToList();
        }
    }
}

namespace PrireNor.EntityManager.EntityFacade
{
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Injection.Attributes;

    /// <summary>Entity metadata facade (SitesController and RubikServices both import this namespace).</summary>
    public partial interface IEntityMDFacade
    {
        /// <summary>The stakeholders (seed "stakeholders"), each known by its entity's guid.</summary>
        List<Prirenor.BusinessEntities.Entities.Entity> GetAllStakeHolderEntitiesInfo();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EntityMDFacade : IEntityMDFacade
    {
        public List<Prirenor.BusinessEntities.Entities.Entity> GetAllStakeHolderEntitiesInfo()
        {
            return Stubs.Stakeholders.All().Select(s => new Prirenor.BusinessEntities.Entities.Entity
            {
                Guid = Stubs.Stakeholders.GuidOf(s),
                Name = (string)s["name"],
                DisplayName = (string)s["displayName"] ?? (string)s["name"]
            }).ToList();
        }
    }
}

namespace PrireNor.EntityManager.EntityFacade
{
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.PAL;

    public partial interface IStakeHolderFacade
    {
        /// <summary>The stakeholder instances the user stands for: the rows that the collections he sees (as an
        /// enabled member of their stakeholder, or collections of no stakeholder) start from.</summary>
        List<IBaseEntity> GetBaseEntitieStakeholders(int idUser);
    }

    public partial class StakeHolderFacade
    {
        public List<IBaseEntity> GetBaseEntitieStakeholders(int idUser)
        {
            return Stubs.PersonalItems.Collections()
                .Where(c => Stubs.PersonalItems.Sees(c, idUser, true))
                .Select(c => new { c.LeftEntity, c.SurrogateKey })
                .Distinct()
                .Where(i => Stubs.EntityData.Row(i.LeftEntity.ToString(), i.SurrogateKey) != null)
                .Select(i => (IBaseEntity)new BaseEntity(i.LeftEntity, i.SurrogateKey))
                .ToList();
        }
    }
}
