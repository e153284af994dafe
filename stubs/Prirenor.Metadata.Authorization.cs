// Stand-in for the missing product library Prirenor.Metadata.Authorization: the kinds of objects that
// permissions are granted on and the kinds of permission.
namespace Prirenor.Metadata.Authorization
{
    public enum AuthorizationObjectType
    {
        Default,
        Page,
        Query,
        BackOfficeCRUD,
        CaseAuthorization,
        ProcessAuthorization,
        WorkflowClass,
        OAuthProvider,
        Role,
        Group,
        Position,
        Location,
        Skill,
        Area,
        Organization
    }

    public enum AuthorizationPermissionType
    {
        Query,
        Read,
        View,
        Execute
    }
}
