// Stand-in for the missing product library PrireNor.Web.Services.Rest.HomeHandler.Model.ValueObject:
// a page of the home's rows (a case and its grid of cells).
using System;
using System.Collections.Generic;

namespace PrireNor.Web.Services.Rest.HomeHandler.Model.ValueObject
{
    /// <summary>One cell: its value as the client shows it.</summary>
    public partial class CellVo
    {
        public CellVo()
        {
        }

        public CellVo(object customValue)
        {
            CustomValue = customValue;
        }

        public object CustomValue { get; set; }
    }

    /// <summary>One row of the home: a case, its process and its cells.</summary>
    public partial class Fields
    {
        public int IdCase { get; set; }
        public Guid IdWfClass { get; set; }
        public CellVo[,] Rows { get; set; } = new CellVo[0, 0];
    }

    /// <summary>A page of rows with the paging totals.</summary>
    public partial class DataResponse
    {
        public List<Fields> Rows { get; set; } = new List<Fields>();
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }
        public int CurrentPage { get; set; }
    }
}
