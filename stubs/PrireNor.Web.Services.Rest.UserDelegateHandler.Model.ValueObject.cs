// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject:
// a page of delegations and the validation messages of the delegation handler.
using System.Collections.Generic;
using Prirenor.Interfaces.UserDelegate;

namespace PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject
{
    public partial class UserDelegatesPageInfo
    {
        public List<UserDelegateInfo> Data { get; set; } = new List<UserDelegateInfo>();
        public PaginationInfo PagInfo { get; set; }
    }

    /// <summary>A validation message: its code (Exception) and the value it is about (Data).</summary>
    public partial class ErrorMessageVO
    {
        public ErrorMessageVO()
        {
        }

        public ErrorMessageVO(string exception, string data)
        {
            Exception = exception;
            Data = data;
        }

        public string Exception { get; set; }
        public string Data { get; set; }
    }
}
