/*
 * Turns user delegate results into JSON content: one overload takes a page of delegates, the other
 * a list of validation error messages.
 */
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.UserDelegate
{
    public interface IUserDelegateSerializer
    {
        JsonContent Serialize(UserDelegatesPageInfo response);
        JsonContent Serialize(List<ErrorMessageVO> listValidation);
    }
}
