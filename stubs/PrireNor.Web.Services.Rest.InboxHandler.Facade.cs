// Stand-in for the missing product library PrireNor.Web.Services.Rest.InboxHandler.Facade: the
// signed-in user's inbox summary, counted from the process engine's open cases and workitems.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.InboxHandler.Facade
{
    public partial interface IInboxHandlerFacade
    {
        Dictionary<string, int> GetInboxSummary(ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class InboxHandlerFacade : IInboxHandlerFacade
    {
        /// <summary>
        /// Running: open cases the user takes part in; ToDo: pending workitems assigned to the user;
        /// WaitingFor: open cases the user created that wait on someone else; Notification: pending
        /// unassigned workitems of a task of one of the user's roles; Open: open cases the user created.
        /// </summary>
        public Dictionary<string, int> GetInboxSummary(ICredential credential)
        {
            var userId = credential?.UserId ?? 0;
            var open = Stubs.ProcessEngine.Cases().Where(c => c.IsOpen).ToList();
            var summary = new Dictionary<string, int>();
            lock (Stubs.ProcessEngine.Lock)
            {
                summary["Running"] = open.Count(c => Stubs.ProcessEngine.IsParticipant(c, userId));
                summary["ToDo"] = open.SelectMany(c => c.Pending).Count(w => w.AssigneeId == userId);
                summary["WaitingFor"] = open.Count(c => c.CreatorId == userId && c.Pending.Any() && c.Pending.All(w => w.AssigneeId != userId));
                summary["Notification"] = open.SelectMany(c => c.Pending).Count(w => w.AssigneeId < 0
                    && Stubs.ProcessEngine.UserHasRole(userId, Stubs.ProcessEngine.FindTask(w.TaskId)?.Role));
                summary["Open"] = open.Count(c => c.CreatorId == userId);
            }
            return summary;
        }
    }
}
