/*
 * Builds query-engine QueryDefinition objects from OData filter, order and paging arguments. Each
 * public method turns the filter text into a definition through an injected filter translator,
 * sets page and page size from skip and top, adds ordering through the order translator, and sets
 * letTheFrameworkDoTheJob to false. The inbox and cases variants share GetQueryDefinitionCommon
 * and then add fixed case-state and user parameters. The cases variant also rewrites the filter so
 * that it matches cases the caller worked on.
 */
using PrireNor.Defs;
using PrireNor.Defs.QueryEngine;
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using Prirenor.Injection.Attributes;
using PrivaTo.Rest.oData.Exceptions;
using PrivaTo.Rest.oData.Utils.Filters;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class QueryDefinitionBuilder : IQueryDefinitionBuilder
    {
        private readonly Filters.IFilterToQueryDefinition _filterToQueryDefinition;
        private readonly IFilterInboxToQueryDefinition _filterInboxToQueryDefinition;
        private readonly IOrderToQueryDefinition _orderToQueryDefinition;
        private QueryParameter parameter;

        public QueryDefinitionBuilder(Filters.IFilterToQueryDefinition filterToQueryDefinition, IOrderToQueryDefinition orderToQueryDefinition, IFilterInboxToQueryDefinition filterInboxToQueryDefinition)
        {
            this._filterToQueryDefinition = filterToQueryDefinition;
            this._orderToQueryDefinition = orderToQueryDefinition;
            this._filterInboxToQueryDefinition = filterInboxToQueryDefinition;
        }

        public QueryDefinition GetQueryDefinition(string filter, string order, int skip, int top, out bool letTheFrameworkDoTheJob, string caseNumber = null, Int32? idCase = null, string caseState = "Running", string relatedPVToProcessEntityAttribName = null)
        {
            QueryDefinition queryDefinition = null;

            // The inbox filter translator is used here too, and every call in this class passes 0
            // as its second argument.
            queryDefinition = _filterInboxToQueryDefinition.ProcessFilter(filter, 0);

            queryDefinition.Configuration.Page = GetActualPage(top, skip);
            queryDefinition.Configuration.PageSize = top;

            // A case state set by the filter takes precedence; caseState, Running by default, is
            // added only when the filter set none.
            if (queryDefinition.Parameters.FirstOrDefault(p => p.XPath == EQueryEngineInternalParam.CASE_STATE.ToString()) == null)
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CASE_STATE, caseState);
           
            _orderToQueryDefinition.AddOrderToQueryDefinition(order, queryDefinition, "IDWORKITEM");

            letTheFrameworkDoTheJob = false;

            return queryDefinition;
        }

        public QueryDefinition GetQueryDefinitionOld(string filter, string order, int skip, int top, out bool letTheFrameworkDoTheJob, string caseNumber = null, Int32? idCase = null, string caseState = "Running", string relatedPVToProcessEntityAttribName = null)
        {
            QueryDefinition queryDefinition = null;

            queryDefinition = _filterToQueryDefinition.ProcessFilter(filter, relatedPVToProcessEntityAttribName, false);

            queryDefinition.Configuration.Page = GetActualPage(top, skip);
            queryDefinition.Configuration.PageSize = top;
            // Only this path flags the configuration as OData-only, and it uses the older filter
            // and order translators.
            queryDefinition.Configuration.OnlyForOData = true;

            if (queryDefinition.Parameters.FirstOrDefault(p => p.XPath == EQueryEngineInternalParam.CASE_STATE.ToString()) == null)
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CASE_STATE, caseState);

            _orderToQueryDefinition.AddOrderToQueryDefinitionOld(order, queryDefinition);

            letTheFrameworkDoTheJob = false;

            return queryDefinition;
        }

        public QueryDefinition GetQueryDefinitionInbox(string filter, string order, int skip, int top, out bool letTheFrameworkDoTheJob, ICredential credential, string caseNumber = null, Int32? idCase = null)
        {
            QueryDefinition queryDefinition = null;

            // Any filter text containing CaseState is refused, because this method fixes the state
            // to Running below.
            if (filter != null && filter.Contains("CaseState"))
            {
                throw new NotHandledParamException("Case Query parameter CaseState not supported");
            }

            GetQueryDefinitionCommon(filter, order, skip, top, out letTheFrameworkDoTheJob, out queryDefinition, "IDWORKITEM");
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CASE_STATE, "Running");
            // Limits the inbox to the calling user's items.
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.USER, credential.UserId);
            return queryDefinition;
        }

        public QueryDefinition GetQueryDefinitionCasesDefault(string filter, string order, int skip, int top, out bool letTheFrameworkDoTheJob, ICredential credential, string caseNumber = null, Int32? idCase = null)
        {
            QueryDefinition queryDefinition = null;

            // Guarantees a standalone worked token: an empty filter becomes worked, and "a eq 1"
            // becomes "a eq 1 and worked". The word boundaries mean a name such as workedby does
            // not count as the token.
            if (filter == null || filter.Equals(""))
                filter = "worked";
            else if (!Regex.IsMatch(filter, @"\bworked\b"))
                filter = filter + " and worked";

            // When createdbyme directly precedes the worked clause, the createdbyme term is
            // dropped, so "createdbyme and worked" turns into " worked".
            if (Regex.IsMatch(filter, @"\bcreatedbyme and worked\b"))
                filter = Regex.Replace(filter, @"\bcreatedbyme and(?= worked\b)", "");

            // Every worked token becomes a comparison with the caller, for example worked eq 'u1'
            // for user id u1.
            filter = Regex.Replace(filter, @"\bworked\b", m => $"worked eq '{credential.UserId}'");

            GetQueryDefinitionCommon(filter, order, skip, top, out letTheFrameworkDoTheJob, out queryDefinition, "IDCASE");

            // Case state defaults to ALL when the filter supplied none.
            if (!queryDefinition.Parameters.Exists(i => i.XPath == "Case_State"))
            {
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CASE_STATE, "ALL");
            }

            // Workitem_Id parameters are renamed to Case_Id before the user parameter is added.
            queryDefinition.Parameters.ForEach(p => ReplaceId(p));
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.USER, "ALL");

            return queryDefinition;

        }

        private void ReplaceId(QueryParameter p)
        {
            if (p.XPath == "Workitem_Id")
            {
                p.XPath = "Case_Id";
            }
        }

        private Double GetActualPage(int top, int skip)
        {
            // Converts offset paging to a 1-based page number. Skip 40 with top 20 gives 3, and
            // skip 30 with top 20 gives 2.5, because the division is not rounded. A top of 0 maps
            // straight to page 1.
            return top == 0 ? 1 : (Convert.ToDouble(skip) / Convert.ToDouble(top)) + 1;
        }

        private void GetQueryDefinitionCommon(string filter, string order, int skip, int top, out bool letTheFrameworkDoTheJob, out QueryDefinition queryDefinition, string orderById)
        {
            queryDefinition = null;

            queryDefinition = _filterInboxToQueryDefinition.ProcessFilter(filter, 0);

            queryDefinition.Configuration.Page = GetActualPage(top, skip);
            queryDefinition.Configuration.PageSize = top;

            // orderById is passed through unchanged: IDWORKITEM from the inbox method and IDCASE
            // from the cases method.
            _orderToQueryDefinition.AddOrderToQueryDefinition(order, queryDefinition, orderById);

            letTheFrameworkDoTheJob = false;

        }
    }
}
