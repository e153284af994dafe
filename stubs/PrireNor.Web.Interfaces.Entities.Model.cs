// Stand-in for the missing product library PrireNor.Web.Interfaces.Entities.Model: value objects of
// the entity and case-list services (a page request, the kind of case list, a filtered page of rows
// and its row set, the filters of a collection).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrireNor.Web.Interfaces.Entities.Model
{
    /// <summary>The case lists of the inbox.</summary>
    public enum EnumCaseStateType
    {
        MyActivities = 0,
        MyPendings = 1,
        MyCases = 2,
        AllCases = 3
    }

    /// <summary>A page request: page number (from 1), page size and the total (-1 or -100: not known).</summary>
    public partial class PaginationInf
    {
        public PaginationInf() : this(1, 10, -1) { }

        public PaginationInf(int page, int pageSize, int totalRecords)
        {
            Page = page < 1 ? 1 : page;
            PageSize = pageSize < 1 ? 10 : pageSize;
            TotalRecords = totalRecords;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
    }

    /// <summary>A filtered page of rows (column name -> value) and the size of the whole result.</summary>
    public partial class CollectionsDataFiltered
    {
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public int TotalRecords { get; set; }
        public int TotalPages => PageSize <= 0 ? 0 : (TotalRecords + PageSize - 1) / PageSize;

        /// <summary>The page as a row set: {page, totalPages, records, rows}.</summary>
        public DataRowSet ConvertToRowSet()
        {
            return new DataRowSet
            {
                ["page"] = Page,
                ["totalPages"] = TotalPages,
                ["records"] = TotalRecords,
                ["rows"] = Rows.Select(r => new Dictionary<string, object>(r)).ToList()
            };
        }
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // ParameterDataCollectionsVO lives in PrireNor.Web.Interfaces.Facts.Model (EntityNewController names it
    // there in full; the other callers import both namespaces).

    /// <summary>An entity instance by entity and surrogate key.</summary>
    public partial class EntityIds
    {
        public Guid GuidEntity { get; set; }
        public long SurrogateKey { get; set; }
    }

    public partial class CollectionsDataFiltered
    {
        /// <summary>The page as an entity row set: {page, totalPages, records, rows}, each row with its "id" (the surrogate key).</summary>
        public object ConvertToRowSetEntity()
        {
            return new Dictionary<string, object>
            {
                ["page"] = Page,
                ["totalPages"] = TotalPages,
                ["records"] = TotalRecords,
                ["rows"] = Rows.Select(r =>
                {
                    var row = new Dictionary<string, object>(r);
                    if (!row.ContainsKey("id") && row.TryGetValue("surrogateKey", out var key))
                    {
                        row["id"] = key;
                    }
                    return row;
                }).ToList()
            };
        }
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    /// <summary>An action that can run on an entity.</summary>
    public partial class EntityActionVO
    {
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    /// <summary>A header column of an entity's instance list.</summary>
    public partial class HeaderAttribute
    {
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    using System.Collections.Generic;

    /// <summary>A page of rows as the REST layer writes it: {page, totalPages, records, rows}.</summary>
    public partial class DataRowSet : Dictionary<string, object>
    {
    }

    /// <summary>The values an attribute takes among a collection's rows (a filter the user may apply).</summary>
    public partial class CollectionFilterVO
    {
        public string Xpath { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public List<CollectionFilterValueVO> Values { get; set; } = new List<CollectionFilterValueVO>();
    }

    /// <summary>One value of a filter: how many rows have it, and whether the current filters select it.</summary>
    public partial class CollectionFilterValueVO
    {
        public string Value { get; set; }
        public int Count { get; set; }
        public bool Selected { get; set; }
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>The values of a row of an entity, by xpath.</summary>
    public partial class EntityTemplateData
    {
        /// <summary>The entity's guid, as text.</summary>
        public string GuidEntity { get; set; }

        public long SurrogateKey { get; set; }

        /// <summary>The values by xpath, as text.</summary>
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class EntityActionVO
    {
        public Prirenor.Metadata.Entities.Actions.EntityAction EntityActionBase { get; set; }

        public Prirenor.Metadata.Entities.Actions.EnumEntityActionType ActionType { get; set; }
    }

    public partial class HeaderAttribute
    {
        public string displayName { get; set; }
        public string fieldValue { get; set; }
        public string dataType { get; set; }
        public string attributeType { get; set; }
        public Guid? RelatedEntity { get; set; }
        public Guid? GuidAttribute { get; set; }
        public Guid? MasterEntity { get; set; }
        public bool isSurrogateKey { get; set; }
    }

    public partial class CollectionsDataFiltered
    {
        private List<EntityTemplateData> _collectionsData;

        /// <summary>The rows as template data (surrogate key and values by xpath).</summary>
        public List<EntityTemplateData> CollectionsData
        {
            get
            {
                return _collectionsData ?? Rows.Select(r => new EntityTemplateData
                {
                    GuidEntity = GuidEntity,
                    SurrogateKey = Convert.ToInt64(r.TryGetValue("surrogateKey", out var key) ? key : r.TryGetValue("id", out var id) ? id : 0),
                    Data = r.ToDictionary(p => p.Key, p => p.Value == null ? null : Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture))
                }).Select(d =>
                {
                    // "id" is the row's surrogate key (as the other values, as text).
                    if (!d.Data.ContainsKey("id"))
                    {
                        d.Data["id"] = Convert.ToString(d.SurrogateKey, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    return d;
                }).ToList();
            }

            set { _collectionsData = value; }
        }
    }
}

namespace PrireNor.Web.Interfaces.Entities.Model
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class CollectionsDataFiltered
    {
        /// <summary>The guid (as text) of the entity the rows belong to, when the producer knows it.</summary>
        public string GuidEntity { get; set; }
    }
}
