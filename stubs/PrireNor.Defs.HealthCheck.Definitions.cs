// Stand-in for the missing product library PrireNor.Defs.HealthCheck.Definitions: the marks of health-check
// tests (the attribute on a module's test methods, its architecture and scope) and the parameters'
// descriptors.
using System;
using System.Collections.Generic;

namespace PrireNor.Defs.HealthCheck.Definitions
{
    public enum HealthCheckArchitecture
    {
        PRIRENOR,
        Rest,
        Web,
        Engine
    }

    public enum HealthCheckScope
    {
        ONDEMAND,
        Node,
        Cluster
    }

    /// <summary>Marks a module's method as a health-check test, with its id (a GUID) and name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public partial class HealthCheckTestMethodAttribute : Attribute
    {
        public HealthCheckTestMethodAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }

        public HealthCheckArchitecture Architecture { get; set; }

        public HealthCheckScope Scope { get; set; }
    }

    /// <summary>One parameter that a module's tests accept.</summary>
    public partial class HealthCheckParamDescriptor
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }
    }

    /// <summary>Collects the parameters that a module declares.</summary>
    public partial class HealthCheckParamsDescriptorCollector
    {
        public List<HealthCheckParamDescriptor> Descriptors { get; } = new List<HealthCheckParamDescriptor>();

        public void Add(string name, string description, string defaultValue)
        {
            Descriptors.Add(new HealthCheckParamDescriptor { Name = name, Description = description, DefaultValue = defaultValue });
        }
    }
}
