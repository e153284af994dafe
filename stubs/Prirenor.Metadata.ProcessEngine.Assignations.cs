// Stand-in for the missing product library Prirenor.Metadata.ProcessEngine.Assignations: who performs
// a task (users, groups, predefined performers or a formula on a process attribute). Plain value
// objects.
using System;
using System.Collections.Generic;

namespace Prirenor.Metadata.ProcessEngine.Assignations
{
    public enum PerformersType
    {
        User,
        Group,
        Predefined,
        Formula
    }

    public enum AssignationMethod
    {
        Everyone,
        LoadBalancing,
        FirstAvailable
    }

    public enum AssignationRuleType
    {
        User,
        Group,
        AssignedTo,
        CurrentUser,
        Initiator,
        Attribute
    }

    public partial class DataBinding
    {
        public string Xpath { get; set; }
    }

    public partial class AssignationRule
    {
        public AssignationRuleType Type { get; set; }
        public List<int> Users { get; set; }
        public List<Guid> Groups { get; set; }
        public DataBinding DataBinding { get; set; }
    }

    public partial class AssignationCondition
    {
        public List<AssignationRule> Rules { get; set; } = new List<AssignationRule>();
    }

    public partial class Precondition
    {
        public PerformersType Type { get; set; }
        public AssignationMethod Method { get; set; }
        public AssignationCondition Condition { get; set; } = new AssignationCondition();
    }

    public partial class Assignations
    {
        public Guid? Id { get; set; }

        /// <summary>The task the assignation belongs to.</summary>
        public Guid? ParentId { get; set; }
        public List<Precondition> Preconditions { get; set; } = new List<Precondition>();
        public PerformersType? SelectedPerformerType { get; set; }
    }
}
