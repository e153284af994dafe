// Stand-in for the missing product library PrireNor.Defs.EntityManager.Entities: a user's
// association with a stakeholder (the stakeholder, its entity).
using System;

namespace PrireNor.Defs.EntityManager.Entities
{
    public partial class StakeholderAssociatedUser
    {
        public int IdUser { get; set; }
        public int IdStakeHolder { get; set; }
        public string Name { get; set; }
        public int IdEntity { get; set; }
        public Guid GuidEntity { get; set; }
        public bool Disabled { get; set; }
    }
}
