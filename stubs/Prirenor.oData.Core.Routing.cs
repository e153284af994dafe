// Stand-in for the missing product library Prirenor.oData.Core.Routing: the oData route and query-option
// attributes that oData controllers put on their (internal) actions, and the attribute-route provider that
// lets controllers inherit route attributes from their base class (the oData dispatch action).
using System;
using System.Collections.Generic;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace Prirenor.oData.Core.Routing
{
    /// <summary>An oData route template, relative to the controller's RoutePrefix, e.g. cases({caseId})/workitems.
    /// The values in parentheses bind to the action's parameters in order.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class oDataRouteAttribute : Attribute
    {
        public oDataRouteAttribute(string template)
        {
            Template = template ?? string.Empty;
        }

        public string Template { get; private set; }
    }

    /// <summary>Binds a parameter to a query-string option such as $top, $skip, $filter.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public partial class oDataQueryOptionAttribute : Attribute
    {
        public oDataQueryOptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Marks the out parameter that receives the total count (@odata.count).</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public partial class oDataTotalCountAttribute : Attribute
    {
    }

    /// <summary>Marks the out bool parameter: true lets the framework apply $filter/$orderby/$skip/$top itself.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public partial class oDataManageQueryOptionsAttribute : Attribute
    {
    }

    /// <summary>Marks the out dictionary parameter whose entries are added to the response object.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public partial class oDataExtraPropertiesAttribute : Attribute
    {
    }

    /// <summary>Attribute-route provider that also reads route attributes inherited from base controllers.</summary>
    public partial class AllowInheritRoutesProvider : DefaultDirectRouteProvider
    {
        protected override IReadOnlyList<IDirectRouteFactory> GetActionRouteFactories(HttpActionDescriptor actionDescriptor)
        {
            return actionDescriptor.GetCustomAttributes<IDirectRouteFactory>(inherit: true);
        }
    }
}
