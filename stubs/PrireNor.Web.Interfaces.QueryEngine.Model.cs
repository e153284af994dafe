// Stand-in for the missing product library PrireNor.Web.Interfaces.QueryEngine.Model: query
// definitions (search parameters, output XPaths, paging) that the query facades run over the
// in-memory state.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs.QueryEngine;

namespace PrireNor.Web.Interfaces.QueryEngine.Model
{
    public enum SearchParameterKind
    {
        Exact,
        ExactOrNull,
        Approx,
        Between
    }

    public partial class SearchParameter
    {
        public string Name { get; set; }
        public SearchParameterKind Kind { get; set; }
        public object Value { get; set; }
        public object To { get; set; }
        public bool Contains { get; set; }
    }

    /// <summary>The open end of a range search.</summary>
    public static partial class NullRangeSearchParameter
    {
        public static readonly object NullValue = null;
    }

    public partial class QueryConfiguration
    {
        /// <summary>The page to read (1-based; oData paging may give a fractional page).</summary>
        public double Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public bool AvoidPlans { get; set; }
    }

    public partial class QueryDefinition
    {
        public QueryConfiguration Configuration { get; } = new QueryConfiguration();
        public List<SearchParameter> Parameters { get; } = new List<SearchParameter>();
        public List<string> OutputXPaths { get; } = new List<string>();

        public void AddExactSearchParameter(EQueryEngineInternalParam parameter, object value) => AddExactSearchParameter(QueryEngineInternalXPathManager.AsXPath(parameter), value);

        public void AddExactSearchParameter(string parameter, object value) =>
            Parameters.Add(new SearchParameter { Name = parameter, Kind = SearchParameterKind.Exact, Value = value });

        public void AddExactOrNullSearchParameter(EQueryEngineInternalParam parameter, object value) =>
            Parameters.Add(new SearchParameter { Name = QueryEngineInternalXPathManager.AsXPath(parameter), Kind = SearchParameterKind.ExactOrNull, Value = value });

        public void AddApproxSearchParameter(EQueryEngineInternalParam parameter, object value, bool contains) =>
            Parameters.Add(new SearchParameter { Name = QueryEngineInternalXPathManager.AsXPath(parameter), Kind = SearchParameterKind.Approx, Value = value, Contains = contains });

        public void AddBetweenParameter(EQueryEngineInternalParam parameter, object from, object to) =>
            Parameters.Add(new SearchParameter { Name = QueryEngineInternalXPathManager.AsXPath(parameter), Kind = SearchParameterKind.Between, Value = from, To = to });

        public void AddOutputXPaths(EQueryEngineInternalParam xpath) => OutputXPaths.Add(xpath.ToString());

        public void AddOutputXPaths(string xpath) => OutputXPaths.Add(xpath);

        /// <summary>The value of the last parameter of that name (null when absent).</summary>
        public SearchParameter Find(EQueryEngineInternalParam parameter) =>
            Parameters.LastOrDefault(p => string.Equals(p.Name, parameter.ToString(), StringComparison.OrdinalIgnoreCase)
                                          || string.Equals(p.Name, QueryEngineInternalXPathManager.AsXPath(parameter), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A query over the cases of the process engine.</summary>
    public partial class CaseQueryDefinition : QueryDefinition
    {
    }
}

namespace PrireNor.Web.Interfaces.QueryEngine.Model
{
    /// <summary>A query parameter given by xpath.</summary>
    public partial class QueryParameter
    {
        private string _xpath;

        public virtual string XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }
    }

    /// <summary>A search parameter is a query parameter whose xpath is its name.</summary>
    public partial class SearchParameter : QueryParameter
    {
        public override string XPath
        {
            get { return Name; }
            set { Name = value; }
        }
    }

    public partial class QueryConfiguration
    {
        /// <summary>The query serves an oData request.</summary>
        public bool OnlyForOData { get; set; }

        /// <summary>The case query serves an oData request (cases only, no workitem rows).</summary>
        public bool CasesOnlyForOData { get; set; }
    }

    public partial class QueryDefinition
    {
        public void AddApproxSearchParameter(EQueryEngineInternalParam parameter, object value) => AddApproxSearchParameter(parameter, value, true);

        public void AddApproxSearchParameter(string parameter, object value) => AddApproxSearchParameter(parameter, value, true);

        public void AddApproxSearchParameter(string parameter, object value, bool contains) =>
            Parameters.Add(new SearchParameter { Name = parameter, Kind = SearchParameterKind.Approx, Value = value, Contains = contains });

        /// <summary>The lower end of a range on the parameter (the upper end stays open until AddBetweenParameterTo).</summary>
        public void AddBetweenParameterFrom(EQueryEngineInternalParam parameter, object from) => AddBetweenParameterFrom(QueryEngineInternalXPathManager.AsXPath(parameter), from);

        public void AddBetweenParameterFrom(string parameter, object from) => Range(parameter).Value = from;

        /// <summary>The upper end of a range on the parameter.</summary>
        public void AddBetweenParameterTo(EQueryEngineInternalParam parameter, object to) => AddBetweenParameterTo(QueryEngineInternalXPathManager.AsXPath(parameter), to);

        public void AddBetweenParameterTo(string parameter, object to) => Range(parameter).To = to;

        private SearchParameter Range(string name)
        {
            var p = Parameters.LastOrDefault(x => x.Kind == SearchParameterKind.Between && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                p = new SearchParameter { Name = name, Kind = SearchParameterKind.Between };
                Parameters.Add(p);
            }

            return p;
        }
    }

    /// <summary>A query over the rows of one entity.</summary>
    public partial class EntityQueryDefinition : QueryDefinition
    {
        public EntityQueryDefinition(int idEntity)
        {
            IdEntity = idEntity;
        }

        public int IdEntity { get; }
    }
}

namespace PrireNor.Web.Interfaces.QueryEngine.Model
{
    public partial class EntityQueryDefinition
    {
        /// <summary>A SQL condition the rows must also meet ("attribute = value" terms joined by AND).</summary>
        public string AdditionalWhereClause { get; set; }
    }
}
