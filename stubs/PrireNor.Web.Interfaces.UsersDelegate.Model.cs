// Stand-in for the missing product library PrireNor.Web.Interfaces.UsersDelegate.Model: the
// validation errors of a delegation.
namespace PrireNor.Web.Interfaces.UsersDelegate.Model
{
    /// <summary>Why a delegation was refused (the client shows workportal-widget-userdelegation-error-{code}).</summary>
    public enum UserDelegateError
    {
        UserNotFound,
        DelegateNotFound,
        SameUser,
        ProcessNotFound,
        InvalidDates,
        Overlap,
        DelegationNotFound
    }
}
