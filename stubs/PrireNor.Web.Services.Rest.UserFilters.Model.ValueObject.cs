// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject:
// the user-filter value objects (a filter property with its elements, a found user, search criteria).
using System.Collections;
using System.Collections.Generic;

namespace PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject
{
    /// <summary>One element of a filter: an id and a display name.</summary>
    public partial class ElementFilter
    {
        public ElementFilter()
        {
        }

        public ElementFilter(object id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public object Id { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>A filter property (Roles, Groups, Positions...) and its elements.</summary>
    public partial class UserFiltersInfo
    {
        public UserFiltersInfo()
        {
        }

        public UserFiltersInfo(string property, List<ElementFilter> elements)
        {
            Property = property;
            GetElements = elements ?? new List<ElementFilter>();
        }

        public string Property { get; set; }
        public List<ElementFilter> GetElements { get; set; } = new List<ElementFilter>();
    }

    /// <summary>A user found by a user-filter search.</summary>
    public partial class UserInfo
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string UserFullName { get; set; }
        public string Domain { get; set; }
        public string SEmail { get; set; }
        public bool BEnabled { get; set; }
        public bool BEnabledForAssignation { get; set; }
    }

    /// <summary>The criteria of a user-filter search (organizational ids in the lists).</summary>
    public partial class UserParamters
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Domain { get; set; }
        public ArrayList Locations { get; set; } = new ArrayList();
        public ArrayList Areas { get; set; } = new ArrayList();
        public ArrayList Roles { get; set; } = new ArrayList();
        public ArrayList Skills { get; set; } = new ArrayList();
        public ArrayList Positions { get; set; } = new ArrayList();
    }
}
