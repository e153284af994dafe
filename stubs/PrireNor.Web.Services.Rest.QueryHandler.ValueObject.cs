// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryHandler.ValueObject: the
// results of the query handler (case lists, query-form searches, query lists). Plain data.
using System;
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.Base.ValueObject;

namespace PrireNor.Web.Services.Rest.QueryHandler.ValueObject
{
    public partial class QueryInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public Guid Entity { get; set; }
        public string EntityName { get; set; }
        public List<string> Parameters { get; set; } = new List<string>();
    }

    public partial class CaseRow
    {
        public int IdCase { get; set; }
        public string RadNumber { get; set; }
        public int ProcessId { get; set; }
        public string Process { get; set; }
        public string Status { get; set; }
        public DateTime CreationDate { get; set; }
        public string Creator { get; set; }
        public int SurrogateKey { get; set; }
        public List<string> CurrentTasks { get; set; } = new List<string>();
    }

    public partial class CasesQueryResult
    {
        public List<CaseRow> Cases { get; set; } = new List<CaseRow>();
        public PaginationInfo PaginationInfo { get; set; }
        public int TotalRecords { get; set; }
    }

    public partial class QueryFormResponse
    {
        public Guid QueryFormGuid { get; set; }
        public Guid EntityGuid { get; set; }
        public string SearchType { get; set; }
        public List<string> Columns { get; set; } = new List<string>();
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();
        public int TotalRecords { get; set; }
        public int PageNumber { get; set; }
        public int NumberOfRows { get; set; }
        public string QuerySQL { get; set; }
    }
}
