// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject:
// value objects of the user handler.
using System;

namespace PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject
{
    public partial class KeyValueVO
    {
        public int Id { get; set; }

        public Guid? Guid { get; set; }

        public string DisplayName { get; set; }
    }
}

namespace PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject
{
    using System.Collections;
    using System.Collections.Generic;
    using LanguageExt;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PrireNor.Web.Services.Rest.Base.ValueObject;

    /// <summary>A user as the user handler hands it to the controllers.</summary>
    public partial class UserVO
    {
        public int IdUser { get; set; }
        public Guid UserGuid { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string UserFullName { get; set; }
        /// <summary>The display name of the user (its full name).</summary>
        public string User { get; set; }
        public string Email { get; set; }
        public int IdDelegateUser { get; set; }
        public string Language { get; set; }
        public string UserStartPage { get; set; }
        public bool? NotifyByEmail { get; set; }
        public bool? DelegateEnabled { get; set; }
        public bool Enabled { get; set; }
        public bool EnabledForAssignation { get; set; }
        public bool Locked { get; set; }
        public int IdBoss { get; set; }
        public string TimeZone { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public List<string> Groups { get; set; } = new List<string>();
        public List<KeyValueVO> Organization { get; set; } = new List<KeyValueVO>();
        /// <summary>Whether the user was authenticated (the answer of a user/password check).</summary>
        public bool Authenticated { get; set; }
        /// <summary>Why an authentication failed.</summary>
        public string Message { get; set; }

        public string ToJson()
        {
            return new JObject
            {
                ["authenticated"] = Authenticated,
                ["idUser"] = IdUser,
                ["guid"] = UserGuid.ToString(),
                ["userName"] = UserName,
                ["domain"] = Domain,
                ["fullName"] = UserFullName,
                ["message"] = Message
            }.ToString(Formatting.None);
        }
    }

    /// <summary>A user picture (base64 content).</summary>
    public partial class PictureVO
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string FullName { get; set; }
        public string Picture { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>The organizational filters of a user search (ids of roles, skills, locations...).</summary>
    public partial class UserFiltersInfo
    {
        public ArrayList Locations { get; set; } = new ArrayList();
        public ArrayList Areas { get; set; } = new ArrayList();
        public ArrayList Roles { get; set; } = new ArrayList();
        public ArrayList Skills { get; set; } = new ArrayList();
        public ArrayList Positions { get; set; } = new ArrayList();
    }

    /// <summary>The criteria of a user search.</summary>
    public partial class UserParameters
    {
        public UserParameters(string userName, string fullName, string domain, UserFiltersInfo filters)
        {
            UserName = userName ?? string.Empty;
            FullName = fullName ?? string.Empty;
            Domain = domain ?? string.Empty;
            Filters = filters ?? new UserFiltersInfo();
        }

        public string UserName { get; }
        public string FullName { get; }
        public string Domain { get; }
        public UserFiltersInfo Filters { get; }
    }

    /// <summary>A page of users.</summary>
    public partial class PaginationUsersVO
    {
        public List<UserVO> Users { get; set; } = new List<UserVO>();
        public PaginationInfo PagInfo { get; set; }
    }

    /// <summary>An id (a GUID or number as text) and its display name.</summary>
    public partial class KeyValueGuid
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>A user's pending request (unlock of a locked account, renewal of an expired password...).</summary>
    public partial class PendingRequestVO
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FullName { get; set; }
        public string Request { get; set; }
    }

    /// <summary>A page of pending requests.</summary>
    public partial class RequestInformation
    {
        public List<PendingRequestVO> Requests { get; set; } = new List<PendingRequestVO>();
        public PaginationInfo PagInfo { get; set; }
    }

    /// <summary>One entry of a user's administration log.</summary>
    public partial class UserLogVO
    {
        public int IdUser { get; set; }
        public DateTime Date { get; set; }
        public string Action { get; set; }
        public string Detail { get; set; }
        public string Admin { get; set; }
    }

    /// <summary>A page of a user's administration log.</summary>
    public partial class PaginationUsersLog
    {
        public List<UserLogVO> Logs { get; set; } = new List<UserLogVO>();
        public PaginationInfo PagInfo { get; set; }
    }

    /// <summary>A page of the authentication log.</summary>
    public partial class PaginationAuthLog
    {
        public List<Prirenor.Interfaces.AuthLog.AuthLogInfo> Logs { get; set; } = new List<Prirenor.Interfaces.AuthLog.AuthLogInfo>();
        public PaginationInfo PagInfo { get; set; }
    }

    /// <summary>The authentication data an administrator sets for a user.</summary>
    public partial class AuthenticationInfoParameters
    {
        public AuthenticationInfoParameters(string password, bool enabled, bool expired, bool locked)
        {
            Password = password;
            Enabled = enabled;
            Expired = expired;
            Locked = locked;
        }

        public string Password { get; }
        public bool Enabled { get; }
        public bool Expired { get; }
        public bool Locked { get; }
    }

    /// <summary>A user's authentication state (no password).</summary>
    public partial class UserAuthenticationInfoVO
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public bool Enabled { get; set; }
        public bool Expired { get; set; }
        public bool Locked { get; set; }
        public DateTime? LastLogin { get; set; }
    }

    /// <summary>The outcome of an operation: a message, or the exception that stopped it.</summary>
    public partial class OperationResultVO
    {
        public string Message { get; set; }
        public Option<Exception> Exception { get; set; } = Option<Exception>.None;
    }
}

namespace PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject
{
    using System;

    /// <summary>A mail to a user with its authentication data.</summary>
    public partial class EmailAuthenticationData
    {
        public EmailAuthenticationData()
        {
        }

        public EmailAuthenticationData(string subject, string body, string emailTo)
        {
            Subject = subject;
            Body = body;
            EmailTo = emailTo;
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public string EmailTo { get; set; }
        public DateTime? Sent { get; set; }
    }
}

namespace PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject
{
    using System.Collections.Generic;

    /// <summary>A property of a user (name and value).</summary>
    public partial class UserPropertyVO
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public partial class UserVO
    {
        /// <summary>The user's picture (base64), empty when he has none.</summary>
        public string UserPicture { get; set; }

        public List<UserPropertyVO> UserProperties { get; set; } = new List<UserPropertyVO>();
    }

    public partial class PaginationUsersVO
    {
        /// <summary>The users of the page (the same list as Users).</summary>
        public List<UserVO> UserVO => Users;
    }
}
