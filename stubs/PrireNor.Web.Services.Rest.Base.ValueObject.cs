// Stand-in for the missing product library PrireNor.Web.Services.Rest.Base.ValueObject: value
// objects shared by the REST handlers (paging).
using System;

namespace PrireNor.Web.Services.Rest.Base.ValueObject
{
    /// <summary>A page request (page number from 1, page size) and, once known, the totals.</summary>
    public partial class PaginationInfo
    {
        public PaginationInfo()
        {
            ActualPage = 1;
            PageSize = 10;
        }

        public PaginationInfo(int actualPage, int pageSize)
            : this(actualPage, pageSize, 0)
        {
        }

        public PaginationInfo(int actualPage, int pageSize, int totalRecords)
        {
            ActualPage = actualPage < 1 ? 1 : actualPage;
            PageSize = pageSize < 1 ? 10 : pageSize;
            TotalRecords = totalRecords;
        }

        public int ActualPage { get; set; }

        public int PageSize { get; set; }

        /// <summary>The number of records of the whole result (-1 or 0 while unknown).</summary>
        public int TotalRecords { get; set; }

        public int TotalPages => TotalRecords <= 0 ? 0 : (int)Math.Ceiling(TotalRecords / (double)PageSize);

        /// <summary>The number of records before the page.</summary>
        public int Skip => (ActualPage - 1) * PageSize;

        /// <summary>The index in the whole result of the i-th record of the page.</summary>
        public int currentIndex(int i) => Skip + i;

        /// <summary>True while the i-th record of the page exists in the whole result.</summary>
        public bool hasRecords(int i) => i >= 0 && i < PageSize && currentIndex(i) < TotalRecords;
    }
}

namespace PrireNor.Web.Services.Rest.Base.ValueObject
{
    /// <summary>A page of data (any list) with its paging figures.</summary>
    public partial class DataPagedInfo
    {
        public DataPagedInfo(PaginationInfo pagInfo, object data)
        {
            PagInfo = pagInfo;
            Data = data;
        }

        public PaginationInfo PagInfo { get; set; }

        public object Data { get; set; }
    }
}

namespace PrireNor.Web.Services.Rest.Base.ValueObject
{
    /// <summary>A filter on a field of entity data.</summary>
    public partial class Filter
    {
    }

    /// <summary>An entity as listed for the user.</summary>
    public partial class EntityInfoVo
    {
    }
}

namespace PrireNor.Web.Services.Rest.Base.ValueObject
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public partial class Filter
    {
        /// <summary>The attribute filtered on.</summary>
        public string Field { get; set; }

        public object Value { get; set; }

        /// <summary>"=", "<>", "<", ">", "like"...</summary>
        public string Operator { get; set; } = "=";

        public Prirenor.DA.Defs.EDataType DataType { get; set; }
    }

    /// <summary>Serialized as {id, name, displayName}: the forms are not part of the list.</summary>
    public partial class EntityInfoVo
    {
        [JsonProperty("id")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>The form that adds an instance (generated from the entity's attributes).</summary>
        [JsonIgnore]
        public Guid? IdAddForm { get; set; }

        /// <summary>The form that edits an instance (generated from the entity's attributes).</summary>
        [JsonIgnore]
        public Guid? IdEditForm { get; set; }

        public static EntityInfoVo FromSeed(JObject entity)
        {
            var name = (string)entity["name"];
            return new EntityInfoVo
            {
                Guid = Guid.Parse((string)entity["guid"]),
                Name = name,
                DisplayName = (string)entity["displayName"] ?? name,
                IdAddForm = Stubs.ProcessEngineGuid.For("entity-add-form", name),
                IdEditForm = Stubs.ProcessEngineGuid.For("entity-edit-form", name)
            };
        }
    }
}
