// Stand-in for the missing product library PrireNor.Web.Interfaces.Plans: the plan manager and the
// plans handler. Plans, their activities, transitions and templates live in memory; a plan may hang
// from a workitem of a case of the process engine's state (Stubs.ProcessEngine). Executing a plan
// starts its first activities (those no transition leads to) as workitems; finishing an activity
// starts its successors; when every activity is finished the plan closes.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.Plans.Model;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Plans
{
    public partial interface IPlanManager
    {
        Guid CreatePlan(Plan plan);
        IEnumerable<Plan> GetPlans(int idUser, PlanState? currentState, Guid? parentWorkItem, bool? contextualized);
        void ExecutePlan(Guid idPlan, ICredential credential);
        void ClosePlan(ICredential credential, Guid idPlan);
        void AbortPlan(ICredential credential, Guid idPlan);
        void UpdatePlan(Plan plan);
        Plan GetPlan(Guid idPlan);
        IEnumerable<WorkItemPlanInfo> GetPlanWorkItems(Guid idPlan);
        IEnumerable<Activity> GetActivitiesByPlan(Guid idPlan);
        Activity GetActivity(Guid idActivity);
        void EditActivity(Activity activity);
        void DeleteActivity(Guid idActivity);
        void CreateTransitionsPlan(Guid idPlan, List<ActivityTransition> transitions);
        IEnumerable<ActivityTransition> GetTransitions(Guid idPlan);
        ParentCaseInfo GetParentCaseInfoByIdPlan(Guid idPlan);
        Plan GetFirstParentPlan(Guid idPlan);
        int GetIdCase(Guid idPlan);
        void SavePlanTemplate(Guid idPlan, string name, string description);
        Guid GeneratePlanFromTemplate(Plan plan, Guid idTemplate);
        IEnumerable<PlanTemplate> GetPlansTemplate(Guid? parentWorkItem);
    }

    public partial interface IPlansHandler
    {
        Plan GetPlan(Guid idPlan, ICredential credential);
        ParentCaseInfo GetFirstParentCaseInfo(Guid idPlan, ICredential credential);
    }

    /// <summary>The plans kept in memory.</summary>
    public static partial class PlanStore
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<Guid, Plan> Plans = new Dictionary<Guid, Plan>();
        internal static readonly Dictionary<Guid, List<ActivityTransition>> Transitions = new Dictionary<Guid, List<ActivityTransition>>();
        internal static readonly Dictionary<Guid, PlanTemplate> Templates = new Dictionary<Guid, PlanTemplate>();

        /// <summary>Plan workitems get ids of their own, far from the process engine's.</summary>
        internal static long NextWorkItemId = 900000;

        internal static Plan Require(Guid idPlan)
        {
            if (!Plans.TryGetValue(idPlan, out var plan))
            {
                throw new KeyNotFoundException($"Plan {idPlan} does not exist.");
            }
            return plan;
        }

        internal static Activity FindActivity(Guid idActivity)
        {
            return Plans.Values.SelectMany(p => p.Activities).FirstOrDefault(a => a.Id == idActivity);
        }

        /// <summary>The case the plan works in: the case of its parent workitem (0 when none).</summary>
        internal static int CaseOf(Plan plan)
        {
            if (plan.IdCase > 0)
            {
                return plan.IdCase;
            }
            if (plan.ParentWorkItem.HasValue)
            {
                var workItem = Stubs.ProcessEngine.FindWorkItem(plan.ParentWorkItem.Value);
                if (workItem != null)
                {
                    return workItem.CaseId;
                }
                var parentActivity = Plans.Values.SelectMany(p => p.Activities.Select(a => new { p, a }))
                    .FirstOrDefault(x => x.a.IdWorkItem.HasValue && Stubs.ProcessEngine.StableGuid("planworkitem", x.a.IdWorkItem.Value) == plan.ParentWorkItem.Value);
                if (parentActivity != null)
                {
                    return CaseOf(parentActivity.p);
                }
            }
            return 0;
        }

        internal static void Start(Plan plan, Activity activity)
        {
            activity.State = ActivityState.Pending;
            activity.StartDate = DateTime.Now;
            activity.IdWorkItem = ++NextWorkItemId;
        }

        internal static Plan Clone(Plan plan)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Plan>(Newtonsoft.Json.JsonConvert.SerializeObject(plan));
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PlanManager : IPlanManager, IPlansHandler
    {
        public Guid CreatePlan(Plan plan)
        {
            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }
            lock (PlanStore.Sync)
            {
                var copy = PlanStore.Clone(plan);
                copy.Id = Guid.NewGuid();
                copy.CurrentState = PlanState.Created;
                copy.CreationDate = DateTime.Now;
                copy.IdCase = PlanStore.CaseOf(copy);
                foreach (var activity in copy.Activities)
                {
                    activity.Id = activity.Id == Guid.Empty ? Guid.NewGuid() : activity.Id;
                    activity.IdPlan = copy.Id;
                    activity.State = ActivityState.Created;
                    activity.IdWorkItem = null;
                }
                PlanStore.Plans[copy.Id] = copy;
                PlanStore.Transitions[copy.Id] = new List<ActivityTransition>();
                return copy.Id;
            }
        }

        public IEnumerable<Plan> GetPlans(int idUser, PlanState? currentState, Guid? parentWorkItem, bool? contextualized)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Plans.Values
                    .Where(p => p.IdUserCreator == idUser || p.Activities.Any(a => a.IdUser == idUser))
                    .Where(p => !currentState.HasValue || p.CurrentState == currentState.Value)
                    .Where(p => !parentWorkItem.HasValue || p.ParentWorkItem == parentWorkItem)
                    .Where(p => !contextualized.HasValue || p.Contextualized == contextualized.Value)
                    .OrderByDescending(p => p.CreationDate)
                    .Select(PlanStore.Clone)
                    .ToList();
            }
        }

        public void ExecutePlan(Guid idPlan, ICredential credential)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                if (plan.CurrentState != PlanState.Created)
                {
                    throw new InvalidOperationException($"Plan {idPlan} is {plan.CurrentState}; only a created plan can be executed.");
                }
                if (plan.Activities.Count == 0)
                {
                    throw new InvalidOperationException($"Plan {idPlan} has no activities.");
                }
                var targets = new HashSet<Guid>(PlanStore.Transitions[idPlan].Select(t => t.IdActivityTo));
                foreach (var activity in plan.Activities.Where(a => !targets.Contains(a.Id)))
                {
                    PlanStore.Start(plan, activity);
                }
                plan.CurrentState = PlanState.Running;
            }
        }

        public void ClosePlan(ICredential credential, Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                foreach (var activity in plan.Activities.Where(a => a.State == ActivityState.Pending))
                {
                    activity.State = ActivityState.Finished;
                    activity.FinishDate = DateTime.Now;
                }
                plan.CurrentState = PlanState.Closed;
            }
        }

        public void AbortPlan(ICredential credential, Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                foreach (var activity in plan.Activities.Where(a => a.State != ActivityState.Finished))
                {
                    activity.State = ActivityState.Aborted;
                }
                plan.CurrentState = PlanState.Aborted;
            }
        }

        public void UpdatePlan(Plan plan)
        {
            lock (PlanStore.Sync)
            {
                var current = PlanStore.Require(plan.Id);
                current.Name = plan.Name ?? current.Name;
                current.Description = plan.Description ?? current.Description;
                current.Contextualized = plan.Contextualized;
                if (plan.Activities != null)
                {
                    var kept = new List<Activity>();
                    foreach (var activity in plan.Activities)
                    {
                        var existing = current.Activities.FirstOrDefault(a => a.Id == activity.Id && activity.Id != Guid.Empty);
                        if (existing == null)
                        {
                            existing = new Activity { Id = activity.Id == Guid.Empty ? Guid.NewGuid() : activity.Id, IdPlan = current.Id, State = ActivityState.Created };
                        }
                        existing.Name = activity.Name;
                        existing.Description = activity.Description;
                        existing.IdUser = activity.IdUser;
                        existing.Duration = activity.Duration;
                        kept.Add(existing);
                    }
                    current.Activities = kept;
                    var ids = new HashSet<Guid>(kept.Select(a => a.Id));
                    PlanStore.Transitions[current.Id] = PlanStore.Transitions[current.Id]
                        .Where(t => ids.Contains(t.IdActivityFrom) && ids.Contains(t.IdActivityTo)).ToList();
                }
            }
        }

        public Plan GetPlan(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Plans.TryGetValue(idPlan, out var plan) ? PlanStore.Clone(plan) : null;
            }
        }

        public Plan GetPlan(Guid idPlan, ICredential credential)
        {
            return GetPlan(idPlan);
        }

        public IEnumerable<WorkItemPlanInfo> GetPlanWorkItems(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Require(idPlan).Activities
                    .Where(a => a.IdWorkItem.HasValue)
                    .Select(a => new WorkItemPlanInfo
                    {
                        IdWorkItem = a.IdWorkItem.Value,
                        IdActivity = a.Id,
                        ActivityName = a.Name,
                        IdUser = a.IdUser,
                        State = a.State,
                        EntryDate = a.StartDate
                    }).ToList();
            }
        }

        public IEnumerable<Activity> GetActivitiesByPlan(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Clone(PlanStore.Require(idPlan)).Activities;
            }
        }

        public Activity GetActivity(Guid idActivity)
        {
            lock (PlanStore.Sync)
            {
                var activity = PlanStore.FindActivity(idActivity);
                return activity == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Activity>(Newtonsoft.Json.JsonConvert.SerializeObject(activity));
            }
        }

        public void EditActivity(Activity activity)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(activity.IdPlan);
                var current = plan.Activities.FirstOrDefault(a => a.Id == activity.Id);
                if (current == null)
                {
                    current = new Activity { Id = activity.Id == Guid.Empty ? Guid.NewGuid() : activity.Id, IdPlan = plan.Id, State = ActivityState.Created };
                    plan.Activities.Add(current);
                    if (plan.CurrentState == PlanState.Running)
                    {
                        PlanStore.Start(plan, current);
                    }
                }
                current.Name = activity.Name ?? current.Name;
                current.Description = activity.Description ?? current.Description;
                current.IdUser = activity.IdUser;
                current.Duration = activity.Duration;
                if (activity.State == ActivityState.Finished && current.State == ActivityState.Pending)
                {
                    current.State = ActivityState.Finished;
                    current.FinishDate = DateTime.Now;
                    var transitions = PlanStore.Transitions[plan.Id];
                    foreach (var next in transitions.Where(t => t.IdActivityFrom == current.Id).Select(t => plan.Activities.FirstOrDefault(a => a.Id == t.IdActivityTo)))
                    {
                        var ready = next != null && next.State == ActivityState.Created &&
                                    transitions.Where(t => t.IdActivityTo == next.Id)
                                        .All(t => plan.Activities.FirstOrDefault(a => a.Id == t.IdActivityFrom)?.State == ActivityState.Finished);
                        if (ready)
                        {
                            PlanStore.Start(plan, next);
                        }
                    }
                    if (plan.Activities.All(a => a.State == ActivityState.Finished || a.State == ActivityState.Aborted))
                    {
                        plan.CurrentState = PlanState.Closed;
                    }
                }
            }
        }

        public void DeleteActivity(Guid idActivity)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Plans.Values.FirstOrDefault(p => p.Activities.Any(a => a.Id == idActivity))
                           ?? throw new KeyNotFoundException($"Activity {idActivity} does not exist.");
                plan.Activities.RemoveAll(a => a.Id == idActivity);
                PlanStore.Transitions[plan.Id].RemoveAll(t => t.IdActivityFrom == idActivity || t.IdActivityTo == idActivity);
            }
        }

        public void CreateTransitionsPlan(Guid idPlan, List<ActivityTransition> transitions)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                var ids = new HashSet<Guid>(plan.Activities.Select(a => a.Id));
                var unknown = transitions.FirstOrDefault(t => !ids.Contains(t.IdActivityFrom) || !ids.Contains(t.IdActivityTo));
                if (unknown != null)
                {
                    throw new ArgumentException($"A transition names an activity that plan {idPlan} does not have.");
                }
                PlanStore.Transitions[idPlan] = transitions.Select(t => new ActivityTransition { IdPlan = idPlan, IdActivityFrom = t.IdActivityFrom, IdActivityTo = t.IdActivityTo }).ToList();
            }
        }

        public IEnumerable<ActivityTransition> GetTransitions(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                PlanStore.Require(idPlan);
                return PlanStore.Transitions[idPlan].ToList();
            }
        }

        public ParentCaseInfo GetParentCaseInfoByIdPlan(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                var idCase = PlanStore.CaseOf(plan);
                var caseRecord = idCase > 0 ? Stubs.ProcessEngine.FindCase(idCase) : null;
                if (caseRecord == null)
                {
                    return null;
                }
                var workItem = plan.ParentWorkItem.HasValue ? Stubs.ProcessEngine.FindWorkItem(plan.ParentWorkItem.Value) : null;
                return new ParentCaseInfo
                {
                    IdCase = caseRecord.Id,
                    RadNumber = caseRecord.RadNumber,
                    ProcessDisplayName = Stubs.ProcessEngine.FindProcess(caseRecord.ProcessId)?.DisplayName,
                    IdWorkItem = workItem?.Id ?? 0,
                    TaskDisplayName = workItem != null ? Stubs.ProcessEngine.FindTask(workItem.TaskId)?.DisplayName : null
                };
            }
        }

        public ParentCaseInfo GetFirstParentCaseInfo(Guid idPlan, ICredential credential)
        {
            var first = GetFirstParentPlan(idPlan);
            return first == null ? null : GetParentCaseInfoByIdPlan(first.Id);
        }

        public Plan GetFirstParentPlan(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                var seen = new HashSet<Guid> { plan.Id };
                while (plan.ParentWorkItem.HasValue)
                {
                    var parentWorkItem = plan.ParentWorkItem.Value;
                    var parent = PlanStore.Plans.Values.FirstOrDefault(p => p.Activities.Any(a =>
                        a.IdWorkItem.HasValue && Stubs.ProcessEngine.StableGuid("planworkitem", a.IdWorkItem.Value) == parentWorkItem));
                    if (parent == null || !seen.Add(parent.Id))
                    {
                        break;
                    }
                    plan = parent;
                }
                return PlanStore.Clone(plan);
            }
        }

        public int GetIdCase(Guid idPlan)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Plans.TryGetValue(idPlan, out var plan) ? PlanStore.CaseOf(plan) : 0;
            }
        }

        public void SavePlanTemplate(Guid idPlan, string name, string description)
        {
            lock (PlanStore.Sync)
            {
                var plan = PlanStore.Require(idPlan);
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException("A plan template needs a name.");
                }
                var template = new PlanTemplate
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Description = description,
                    IdSourcePlan = idPlan,
                    Activities = PlanStore.Clone(plan).Activities,
                    Transitions = PlanStore.Transitions[idPlan].ToList()
                };
                PlanStore.Templates[template.Id] = template;
            }
        }

        public Guid GeneratePlanFromTemplate(Plan plan, Guid idTemplate)
        {
            PlanTemplate template;
            lock (PlanStore.Sync)
            {
                if (!PlanStore.Templates.TryGetValue(idTemplate, out template))
                {
                    throw new KeyNotFoundException($"Plan template {idTemplate} does not exist.");
                }
            }
            var map = template.Activities.ToDictionary(a => a.Id, a => Guid.NewGuid());
            var newPlan = PlanStore.Clone(plan ?? new Plan());
            newPlan.Name = string.IsNullOrEmpty(newPlan.Name) ? template.Name : newPlan.Name;
            newPlan.Description = newPlan.Description ?? template.Description;
            newPlan.Activities = template.Activities.Select(a => new Activity
            {
                Id = map[a.Id],
                Name = a.Name,
                Description = a.Description,
                IdUser = a.IdUser,
                Duration = a.Duration
            }).ToList();
            var id = CreatePlan(newPlan);
            CreateTransitionsPlan(id, template.Transitions.Select(t => new ActivityTransition { IdActivityFrom = map[t.IdActivityFrom], IdActivityTo = map[t.IdActivityTo] }).ToList());
            return id;
        }

        public IEnumerable<PlanTemplate> GetPlansTemplate(Guid? parentWorkItem)
        {
            lock (PlanStore.Sync)
            {
                return PlanStore.Templates.Values
                    .Where(t => !parentWorkItem.HasValue || (PlanStore.Plans.TryGetValue(t.IdSourcePlan, out var source) && source.ParentWorkItem == parentWorkItem))
                    .OrderBy(t => t.Name)
                    .ToList();
            }
        }
    }
}
