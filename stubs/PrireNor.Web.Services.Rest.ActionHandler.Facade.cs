// Stand-in for the missing product library PrireNor.Web.Services.Rest.ActionHandler.Facade: runs a
// rule action of an entity on one instance (the seed data's entity actions and rows, through the
// entity action manager).
using System;
using System.Collections.Generic;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.Entities;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.ActionHandler.Facade
{
    public partial interface IActionHandlerFacade
    {
        /// <summary>Runs the action (guidAction) of the entity (guidEntity) on the instance of that
        /// surrogate key; true when it changed the instance.</summary>
        bool ExecuteRule(ICredential credential, int surrogateKey, string guidEntity, string guidAction);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ActionHandlerFacade : IActionHandlerFacade
    {
        private readonly IActionManager _actionManager;

        public ActionHandlerFacade(IActionManager actionManager)
        {
            _actionManager = actionManager;
        }

        public bool ExecuteRule(ICredential credential, int surrogateKey, string guidEntity, string guidAction)
        {
            var entity = Guid.Parse(guidEntity);
            var action = Guid.Parse(guidAction);
            if (Stubs.EntityData.Row(entity.ToString(), surrogateKey) == null)
            {
                throw new KeyNotFoundException("The entity " + guidEntity + " has no instance " + surrogateKey + ".");
            }
            var parameters = new Dictionary<string, string> { ["mapping"] = "[{\"surrogateKey\":[" + surrogateKey + "]}]" };
            return _actionManager.ExecuteRule(action, entity, parameters, credential, null);
        }
    }
}
