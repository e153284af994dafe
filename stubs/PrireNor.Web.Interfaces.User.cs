// Stand-in for the missing product library PrireNor.Web.Interfaces.User: the user's searches manager
// (runs a saved search over the entity data).
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.User
{
    public partial interface ISearchesManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SearchesManager : ISearchesManager
    {
    }
}

namespace PrireNor.Web.Interfaces.User
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Entities.Model;
    using PrireNor.Web.Interfaces.Forms.Model;
    using PrireNor.WFES.Query;
    using Prirenor.Metadata.Forms;

    public partial interface ISearchesManager
    {
        /// <summary>
        /// A page (from 1) of the rows of the template's entity (seed entities) that meet the parameters: each
        /// parameter's xpath names an attribute; Exact/Equal/Eq compare for equality, the other search types
        /// look for the text. Parameters without a value are skipped.
        /// </summary>
        CollectionsDataFiltered GetEntityDataByTemplate(Guid templateId, List<ParameterVo> parameters, int page, int pageSize, ICredential credential,
            bool calculateFilters = true, bool isOData = false, TemplateType templateType = TemplateType.Base, EQueryClass queryClass = EQueryClass.Normal,
            bool onlyLocalResults = false);
    }

    public partial class SearchesManager
    {
        public CollectionsDataFiltered GetEntityDataByTemplate(Guid templateId, List<ParameterVo> parameters, int page, int pageSize, ICredential credential,
            bool calculateFilters = true, bool isOData = false, TemplateType templateType = TemplateType.Base, EQueryClass queryClass = EQueryClass.Normal,
            bool onlyLocalResults = false)
        {
            var rows = Stubs.EntityData.Rows(templateId.ToString())
                       ?? throw new KeyNotFoundException("The entity " + templateId + " does not exist.");
            // "id" is the surrogate key; a list of values selects the rows that match any of them.
            var filters = (parameters ?? new List<ParameterVo>())
                .Where(p => p.Value != null)
                .Select(p =>
                {
                    var xpath = string.Equals(p.Xpath, "id", StringComparison.OrdinalIgnoreCase) ? "surrogateKey" : p.Xpath;
                    var value = Newtonsoft.Json.Linq.JToken.FromObject(p.Value);
                    var values = value is Newtonsoft.Json.Linq.JArray list ? list.ToList() : new List<Newtonsoft.Json.Linq.JToken> { value };
                    return values.Select(v => Stubs.PersonalItems.Filter(xpath, v, p.SearchType.ToString())).Where(f => f != null).ToList();
                })
                .Where(any => any.Count > 0).ToList();
            var result = Stubs.PersonalItems.Page(rows.Where(r => filters.All(any => any.Any(f => f.Holds(r)))), page, pageSize);
            result.GuidEntity = templateId.ToString();
            return result;
        }
    }
}
