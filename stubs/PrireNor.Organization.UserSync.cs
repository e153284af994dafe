// Stand-in for the missing product library PrireNor.Organization.UserSync: the request and answer of
// a bulk user synchronization.
using System.Collections.Generic;

namespace PrireNor.Organization.UserSync
{
    /// <summary>One user to create or update.</summary>
    public partial class UserSyncData
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool? Enabled { get; set; }
    }

    /// <summary>The users of a synchronization request.</summary>
    public partial class UserSynchronization
    {
        public List<UserSyncData> Data { get; set; } = new List<UserSyncData>();

        public int DataCount => Data?.Count ?? 0;
    }

    /// <summary>One synchronization error.</summary>
    public partial class UserSyncError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public static partial class UserSyncErrors
    {
        public static UserSyncError GenericError(string message)
        {
            return new UserSyncError { Code = "GenericError", Message = message };
        }
    }

    /// <summary>The answer of a synchronization: counts and errors.</summary>
    public partial class UserSyncResponse
    {
        public int NumberOfUsersCreated { get; set; }
        public int NumberOfUsersUpdated { get; set; }
        public int NumberOfUsersWithError { get; set; }
        public int TotalUsersProcessed { get; set; }
        public List<UserSyncError> Errors { get; set; } = new List<UserSyncError>();
    }
}
