// Stand-in for the missing product library Prirenor.Interfaces.UserDelegate: the delegation of a
// user's work to another user (one delegation per process and period) and the paging of its lists.
using System;

namespace Prirenor.Interfaces.UserDelegate
{
    /// <summary>A page request (CurrentPage from 1, PageSize) and the totals once the list is read.</summary>
    public partial class PaginationInfo
    {
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }

        /// <summary>Sets the totals for a list of that many records.</summary>
        public void SetTotal(int totalRecords)
        {
            if (CurrentPage < 1) CurrentPage = 1;
            if (PageSize < 1) PageSize = 10;
            TotalRecords = totalRecords;
            TotalPages = (int)Math.Ceiling(totalRecords / (double)PageSize);
        }

        public int Skip => (Math.Max(CurrentPage, 1) - 1) * (PageSize < 1 ? 10 : PageSize);
    }

    /// <summary>One delegation: a user's work on a process, handed to a delegate for a period.</summary>
    public partial class UserDelegateInfo
    {
        public int IdBaDelegate { get; set; }
        public int IdUser { get; set; }
        public int IdDelegate { get; set; }
        public int IdProcess { get; set; }
        public string UserFullName { get; set; }
        public string UserDelegateFullName { get; set; }
        public string ProcessName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool EnableSubDelegate { get; set; }
    }
}
