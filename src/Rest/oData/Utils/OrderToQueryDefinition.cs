/*
 * Translates an OData-style "orderby" string such as "@CaseNumber desc" into search parameters on
 * a QueryDefinition. Each call adds an "orden" entry naming the sort column, plus a
 * "<prefix>_<column>" entry whose value is "1" for ascending or "0" for descending.
 * AddOrderToQueryDefinition maps "@"-prefixed property names to fixed columns and passes any other
 * name through with the "E_"/"S_" prefixes. AddOrderToQueryDefinitionOld handles path-style names
 * and throws for anything it does not list.
 */
using System;
using PrivaTo.Rest.oData.Exceptions;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    internal class OrderToQueryDefinition : IOrderToQueryDefinition
    {

        private FilterParser _parser;


        /// <summary>
        /// Adds the order to query definition.
        /// </summary>
        /// <param name="orderby">The order by string.</param>
        /// <param name="queryDefinition">The query definition.</param>
        /// <param name="orderById">The column used when ordering by id.</param>
        public void AddOrderToQueryDefinition(string orderby, QueryDefinition queryDefinition, string orderById)
        {
            // Only the exact empty string skips ordering and leaves the query definition
            // unchanged.
            if (orderby == string.Empty)
            {
                return;
            }

            var orderbyValue = string.Empty;
            // Direction flag: "1" means ascending and stays that way unless the input ends in
            // "desc".
            var ascDesc = "1";
            // Prefix of the direction parameter: "T" for the known columns below, switched to "S"
            // for pass-through names in the default case.
            var filter = "T";
            // The property name is the text before the first space, so "@CreationDate desc" yields
            // "@CreationDate".
            var orderbyName = orderby.Split(' ')[0];
            switch (orderbyName)
            {
                // "id" sorts on the caller-supplied column, e.g. orderById "IDCASE" gives
                // orden=IDCASE and T_IDCASE=<direction>.
                case "id":
                    queryDefinition.AddExactSearchParameter("orden", orderById);
                    orderbyValue = orderById;
                    break;
                case "@CaseNumber":
                    orderbyValue = "RADNUMBER";
                    queryDefinition.AddExactSearchParameter("orden", "RADNUMBER");
                    break;
                case "@TaskDisplayName":
                    orderbyValue = "IDTASK";
                    queryDefinition.AddExactSearchParameter("orden", "CurrentTask");
                    break;
                case "@ProcessDisplayName":
                    orderbyValue = "IDWFCLASS";
                    queryDefinition.AddExactSearchParameter("orden", "WFCLSDISPLAYNAME");
                    break;
                case "@CreationDate":
                    orderbyValue = "CREATIONDATE";
                    queryDefinition.AddExactSearchParameter("orden", "CASCREATIONDATE");
                    break;
                case "@ExpirationDate":
                // Both names share one mapping and sort on the work item's estimated solution
                // date.
                case "@TaskState":
                    orderbyValue = "EXPIRYDATE";
                    queryDefinition.AddExactSearchParameter("orden", "wiEstimatedSolutionDate");
                    break;
                case "@SolutionDate":
                    orderbyValue = "SOLUTIONDATE";
                    queryDefinition.AddExactSearchParameter("orden", "CASSOLUTIONDATE");
                    break;
                    case "@CurrentUserFullName":
                    case "@CurrentUserLocation":
                    case "@CurrentUserUsername":
                    case "@IdCase":
                    case "@GuidProcess":
                    case "@ProcessType":
                    case "@IdWorkFlow":
                    case "@HasSummaryForm":
                    case "@IdWorkItem":
                    case "@IdTaskType":
                    case "@Category":
                    case "@CaseState":
                        // These known properties are rejected instead of being passed through as
                        // entity attributes by the default case.
                        throw new NotHandledParamException("orderby not supported");
                    default:
                        // Any other name is used as is, e.g. "Amount asc" gives orden=E_Amount and
                        // S_Amount=1.
                        orderbyValue = orderby.Split(' ')[0];
                        filter = "S";
                        queryDefinition.AddExactSearchParameter("orden", "E_" + orderbyValue);
                        break;
                }

            // The check looks at the end of the whole string, so "@CaseNumber desc" gives "0" and
            // "@CaseNumber asc" or "@CaseNumber" keeps "1".
            if (orderby.EndsWith("desc"))
            {
                ascDesc = "0";
            }

            // Worked example: "@TaskDisplayName desc" ends with orden=CurrentTask and T_IDTASK=0.
            queryDefinition.AddExactSearchParameter(filter + "_" + orderbyValue, ascDesc);

        }

        /// <summary>
        /// Same contract as AddOrderToQueryDefinition but for path-style names such as
        /// "workitems/taskName". It always uses the "T_" prefix, and any name not listed throws
        /// NotHandledParamException.
        /// </summary>
        public void AddOrderToQueryDefinitionOld(string orderby, QueryDefinition queryDefinition)
        {
            if (orderby == string.Empty)
            {
                return;
            }

            var orderbyValue = string.Empty;
            var ascDesc = "1";

            var orderbyName = orderby.Split(' ')[0];
            switch (orderbyName)
            {
                case "caseNumber":
                    orderbyValue = "RADNUMBER";
                    queryDefinition.AddExactSearchParameter("orden", "RADNUMBER");
                    break;
                case "workitems/taskName":
                    orderbyValue = "IDTASK";
                    queryDefinition.AddExactSearchParameter("orden", "CurrentTask");
                    break;
                case "processName":
                    orderbyValue = "IDWFCLASS";
                    queryDefinition.AddExactSearchParameter("orden", "WFCLSDISPLAYNAME");
                    break;
                case "creationDate":
                    orderbyValue = "CREATIONDATE";
                    queryDefinition.AddExactSearchParameter("orden", "CASCREATIONDATE");
                    break;
                case "workitems/solutionDate":
                    orderbyValue = "EXPIRYDATE";
                    queryDefinition.AddExactSearchParameter("orden", "wiEstimatedSolutionDate");
                    break;
                case "solutionDate":
                    orderbyValue = "SOLUTIONDATE";
                    queryDefinition.AddExactSearchParameter("orden", "CASSOLUTIONDATE");
                    break;
                case "workitems/estimatedSolutionDate":
                    orderbyValue = "EXPIRYDATE";
                    queryDefinition.AddExactSearchParameter("orden", "wiEstimatedSolutionDate");
                    break;
                case "estimatedSolutionDate":
                    orderbyValue = "SOLUTIONDATE";
                    queryDefinition.AddExactSearchParameter("orden", "CASSOLUTIONDATE");
                    break;
                default:
                    throw new NotHandledParamException("orderby not supported");
            }

            if (orderby.EndsWith("desc"))
            {
                ascDesc = "0";
            }

            // E.g. "processName desc" adds orden=WFCLSDISPLAYNAME and T_IDWFCLASS=0.
            queryDefinition.AddExactSearchParameter("T_" + orderbyValue, ascDesc);
        }
    }
}
