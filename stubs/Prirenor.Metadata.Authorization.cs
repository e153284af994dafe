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

namespace Prirenor.Metadata.Authorization
{
    /// <summary>Marks an action with the kind of object it reads or changes and the permission it needs on it.</summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = true)]
    public partial class AuthorizationObjectAttribute : System.Attribute
    {
        public AuthorizationObjectAttribute(AuthorizationObjectType objectType, AuthorizationPermissionType permissionType)
        {
            ObjectType = objectType;
            PermissionType = permissionType;
        }

        public AuthorizationObjectType ObjectType { get; }
        public AuthorizationPermissionType PermissionType { get; }
    }
}
