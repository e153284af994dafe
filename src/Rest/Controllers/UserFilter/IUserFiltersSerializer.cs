/*
 * Turns user filter data into JSON content, with the overload picked by argument type. The
 * three-list form takes three separate filter lists in one call.
 */
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.UserFilter
{
    public interface IUserFiltersSerializer
    {
        JsonContent Serialize(List<UserFiltersInfo> preferences, List<UserFiltersInfo> preferencesUser, List<UserFiltersInfo> preferencesAll);
        JsonContent Serialize(UserFiltersInfo processUser);
        JsonContent Serialize(List<UserInfo> result);
    }
}
