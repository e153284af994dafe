/*
 * Turns a single OData $filter comparison into a case query definition that always starts with a
 * Running status condition. The parsed tree decides the branch. A property path beginning with
 * workitems/ maps to work-item parameters, and a bare property maps to case parameters.
 * Unsupported properties and operators raise NotHandledParamException. GetISO8601Date is a
 * separate helper that reads ISO 8601 text through Json.NET's date handling.
 */
using Prirenor.Injection.Attributes;
using System;
using System.Collections.Generic;
using Prirenor.oData.Core.Query.Actions.Parsers;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
using PrireNor.Defs.QueryEngine;
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrivaTo.Rest.oData.Exceptions;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using PrireNor.UI.WFBase;
using Newtonsoft.Json;

namespace PrivaTo.Rest.oData.Utils
{
    /// <summary>
    /// Registered as the default implementation of its interface with a scoped lifetime, so each
    /// scope gets its own parser instance.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Scoped)]
    public class FilterToQueryDefinition : IFilterToQueryDefinition
    {
        private FilterParser _parser;
        private IDateForQueryEngineUtil _dateForQueryEngineUtil;

        public FilterToQueryDefinition(IDateForQueryEngineUtil dateForQueryEngineUtil)
        {
            this._parser = new FilterParser();
            this._dateForQueryEngineUtil = dateForQueryEngineUtil;
        }

        public QueryDefinition ProcessFilter(string filter)
        {
            var queryDefinition = new CaseQueryDefinition();
            // Every returned definition, even for an empty filter, restricts results to running
            // cases.
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.status, "Running");

            // Only an exact empty string short-circuits, leaving the Running condition as the sole
            // parameter; any other value, whitespace included, goes to the parser.
            if (filter == string.Empty) return queryDefinition;

            try
            {
                var parsedFilter = _parser.Parse(filter);

                // Only a single binary comparison is accepted; any other root node type ends up as
                // "Operator not supported".
                if (parsedFilter.Type == "BinaryOperator")
                {
                    //Only one filter is allowed, the first operand is a property and the second operand is a value
                    List<Element<Filter>> operand1 = parsedFilter.Children[0].Children;
                    // The right operand must be a constant element; if it is not, the cast fails
                    // and the catch below rewraps the error.
                    string operand2 = ((ConstantElement<Filter>)parsedFilter.Children[1]).Value.ToString();

                    // A left operand whose first two tokens are workitems and / is a work-item
                    // path, for example workitems/id eq 5. Its last token names the property, so
                    // that example adds taskIdCase = 5.
                    if (operand1 != null && operand1[0].Token == "workitems" && operand1[1].Token == "/")
                    {
                        var property = operand1[operand1.Count - 1].Token;

                        switch (property)
                        {
                            case "id":
                                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.taskIdCase, Convert.ToInt32(operand2));
                                break;
                            case "taskName":
                                throw new NotHandledParamException("Task name query parameter not supported");
                            case "solutionDate":
                                throw new NotHandledParamException("Task solution date query parameter not supported");
                            case "state":
                                // The state value from the filter is mapped to its state name
                                // before being used as the work-item state label.
                                string parsedState = new Util().GetStateName(operand2);
                                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.stateWorkitemLabel, parsedState);
                                break;
                            default:
                                //we ignore the attribute, returning all the items
                                break;
                        }
                    }
                    else
                    {
                        // Without the workitems/ prefix the left operand's own token is the case
                        // property. For example, caseNumber eq 'X' adds an exact caseNumber match,
                        // while an unknown property is rejected rather than ignored.
                        switch (parsedFilter.Children[0].Token)
                        {
                            case "id":
                                // Convert.ToInt32 throws for non-numeric text, which the catch
                                // below turns into a NotHandledParamException.
                                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.idCase, Convert.ToInt32(operand2));
                                break;
                            case "caseNumber":
                                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.caseNumber, operand2);
                                break;
                            case "solutionDate":
                                throw new NotHandledParamException("Case solution date query parameter not supported");
                            case "creationDate":
                                throw new NotHandledParamException("Case creation date query parameter not supported");
                            case "processName":
                                throw new NotHandledParamException("Case process Name query parameter not supported");
                            default:
                                throw new NotHandledParamException("Case Query parameter not supported");
                        }
                    }
                }
                else
                    throw new NotHandledParamException("Operator not supported");
            }
            catch (Exception ex)
            {
                // Every failure in the try block, including the NotHandledParamExceptions thrown
                // above, leaves as a NotHandledParamException. It carries the caught message and
                // the caught exception's inner exception.
                throw new NotHandledParamException(ex.Message, ex.InnerException);
            }

            return queryDefinition;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace input and for any text Json.NET cannot read
        /// as a DateTime.
        /// </summary>
        public DateTime? GetISO8601Date(string dateAsISO8601String)
        {
            if (!string.IsNullOrWhiteSpace(dateAsISO8601String))
            {
                try
                {
                    // Trimming and wrapping the text in double quotes turns it into a JSON string
                    // literal, which lets Json.NET's ISO 8601 date parsing produce the DateTime.
                    dateAsISO8601String = "\"" + dateAsISO8601String.Trim() + "\"";
                    var result = JsonConvert.DeserializeObject<DateTime>(dateAsISO8601String);
                    return result;
                }
                catch
                {

                }
            }

            return null;
        }
    }
}
