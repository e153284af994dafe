// Stand-in for the missing product library PrireNor.Web.Interfaces.Plans.Model: plans (ad hoc lists
// of activities inside a case), their activities, transitions, workitems and templates. Plain value
// objects; the *Guid variants carry user Guids where the plain ones carry user ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrireNor.Web.Interfaces.Plans.Model
{
    public enum PlanState
    {
        Created,
        Running,
        Closed,
        Aborted
    }

    public enum ActivityState
    {
        Created,
        Pending,
        Finished,
        Aborted
    }

    public partial class Activity
    {
        public Guid Id { get; set; }
        public Guid IdPlan { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int IdUser { get; set; }
        public ActivityState State { get; set; }
        public int Duration { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? FinishDate { get; set; }
        public long? IdWorkItem { get; set; }

        public static Activity Parse(ActivityGuid activity, Func<Guid, int> toUserId)
        {
            return new Activity
            {
                Id = activity.Id,
                IdPlan = activity.IdPlan,
                Name = activity.Name,
                Description = activity.Description,
                IdUser = activity.UserGuid.HasValue && activity.UserGuid.Value != Guid.Empty ? toUserId(activity.UserGuid.Value) : 0,
                State = activity.State,
                Duration = activity.Duration,
                StartDate = activity.StartDate,
                FinishDate = activity.FinishDate,
                IdWorkItem = activity.IdWorkItem
            };
        }
    }

    public partial class ActivityGuid
    {
        public Guid Id { get; set; }
        public Guid IdPlan { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? UserGuid { get; set; }
        public ActivityState State { get; set; }
        public int Duration { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? FinishDate { get; set; }
        public long? IdWorkItem { get; set; }

        public static ActivityGuid Parse(Activity activity, Func<int, Guid> toUserGuid)
        {
            return new ActivityGuid
            {
                Id = activity.Id,
                IdPlan = activity.IdPlan,
                Name = activity.Name,
                Description = activity.Description,
                UserGuid = activity.IdUser > 0 ? toUserGuid(activity.IdUser) : (Guid?)null,
                State = activity.State,
                Duration = activity.Duration,
                StartDate = activity.StartDate,
                FinishDate = activity.FinishDate,
                IdWorkItem = activity.IdWorkItem
            };
        }
    }

    public partial class ActivityTransition
    {
        public Guid IdPlan { get; set; }
        public Guid IdActivityFrom { get; set; }
        public Guid IdActivityTo { get; set; }
    }

    public partial class Plan
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PlanState CurrentState { get; set; }
        public int IdUserCreator { get; set; }
        public Guid? ParentWorkItem { get; set; }
        public bool Contextualized { get; set; }
        public DateTime CreationDate { get; set; }
        public int IdCase { get; set; }
        public List<Activity> Activities { get; set; } = new List<Activity>();
        public bool hasDiscussionsOrComment { get; set; }

        public static Plan Parse(PlanGuid plan, Func<Guid, int> toUserId)
        {
            return new Plan
            {
                Id = plan.Id,
                Name = plan.Name,
                Description = plan.Description,
                CurrentState = plan.CurrentState,
                IdUserCreator = plan.UserCreator.HasValue && plan.UserCreator.Value != Guid.Empty ? toUserId(plan.UserCreator.Value) : 0,
                ParentWorkItem = plan.ParentWorkItem,
                Contextualized = plan.Contextualized,
                CreationDate = plan.CreationDate,
                IdCase = plan.IdCase,
                Activities = (plan.Activities ?? new List<ActivityGuid>()).Select(a => Activity.Parse(a, toUserId)).ToList(),
                hasDiscussionsOrComment = plan.hasDiscussionsOrComment
            };
        }
    }

    public partial class PlanGuid
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PlanState CurrentState { get; set; }
        public Guid? UserCreator { get; set; }
        public Guid? ParentWorkItem { get; set; }
        public bool Contextualized { get; set; }
        public DateTime CreationDate { get; set; }
        public int IdCase { get; set; }
        public List<ActivityGuid> Activities { get; set; } = new List<ActivityGuid>();
        public bool hasDiscussionsOrComment { get; set; }

        public static PlanGuid Parse(Plan plan, Func<int, Guid> toUserGuid)
        {
            return new PlanGuid
            {
                Id = plan.Id,
                Name = plan.Name,
                Description = plan.Description,
                CurrentState = plan.CurrentState,
                UserCreator = plan.IdUserCreator > 0 ? toUserGuid(plan.IdUserCreator) : (Guid?)null,
                ParentWorkItem = plan.ParentWorkItem,
                Contextualized = plan.Contextualized,
                CreationDate = plan.CreationDate,
                IdCase = plan.IdCase,
                Activities = (plan.Activities ?? new List<Activity>()).Select(a => ActivityGuid.Parse(a, toUserGuid)).ToList(),
                hasDiscussionsOrComment = plan.hasDiscussionsOrComment
            };
        }
    }

    public partial class WorkItemPlanInfo
    {
        public long IdWorkItem { get; set; }
        public Guid IdActivity { get; set; }
        public string ActivityName { get; set; }
        public int IdUser { get; set; }
        public ActivityState State { get; set; }
        public DateTime? EntryDate { get; set; }
    }

    public partial class WorkItemPlanInfoGuid
    {
        public long IdWorkItem { get; set; }
        public Guid IdActivity { get; set; }
        public string ActivityName { get; set; }
        public Guid? UserGuid { get; set; }
        public ActivityState State { get; set; }
        public DateTime? EntryDate { get; set; }

        public static WorkItemPlanInfoGuid Parse(WorkItemPlanInfo info, Func<int, Guid> toUserGuid)
        {
            return new WorkItemPlanInfoGuid
            {
                IdWorkItem = info.IdWorkItem,
                IdActivity = info.IdActivity,
                ActivityName = info.ActivityName,
                UserGuid = info.IdUser > 0 ? toUserGuid(info.IdUser) : (Guid?)null,
                State = info.State,
                EntryDate = info.EntryDate
            };
        }
    }

    public partial class PlanTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid IdSourcePlan { get; set; }
        public List<Activity> Activities { get; set; } = new List<Activity>();
        public List<ActivityTransition> Transitions { get; set; } = new List<ActivityTransition>();
    }

    public partial class ParentCaseInfo
    {
        public int IdCase { get; set; }
        public string RadNumber { get; set; }
        public string ProcessDisplayName { get; set; }
        public long IdWorkItem { get; set; }
        public string TaskDisplayName { get; set; }
        public bool hasDiscussionsOrComment { get; set; }
    }
}
