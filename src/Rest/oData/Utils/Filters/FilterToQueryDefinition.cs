/*
 * Turns an OData $filter string into a case QueryDefinition for the query engine. ProcessFilter
 * parses the filter and branches on the root element. A single comparison is mapped onto task or
 * case parameters; date fields go through ManageDateFiltersProcessDataEntity and
 * IDateForQueryEngineUtil. An XPath root is handed to IFilterToParamVoList in query-engine mode,
 * and each resulting ParamVO is added through AddParamToQueryDefinition. Unsupported fields,
 * operators and any failure surface as NotHandledParamException.
 */
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
using PrireNor.Defs.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using PrivaTo.Rest.oData.Exceptions;

namespace PrivaTo.Rest.oData.Utils.Filters
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class FilterToQueryDefinition : IFilterToQueryDefinition
    {
        private FilterParser _parser;
        private IDateForQueryEngineUtil _dateForQueryEngineUtil;
        private IFilterToParamVoList _filterToParamVoList;

        public FilterToQueryDefinition(IDateForQueryEngineUtil dateForQueryEngineUtil, IFilterToParamVoList filterToParamVoList)
        {
            _parser = new FilterParser();
            _dateForQueryEngineUtil = dateForQueryEngineUtil;
            _filterToParamVoList = filterToParamVoList;
        }

        /// <summary>
        /// Always returns a new CaseQueryDefinition marked OnlyForOData. An empty string returns it
        /// with no parameters. relatedPVToProcessEntityAttribName prefixes field paths, and
        /// putParameterAsItComes lets unknown fields through as exact "eq" searches.
        /// </summary>
        public QueryDefinition ProcessFilter(string filter, string relatedPVToProcessEntityAttribName = null, bool putParameterAsItComes = false)
        {
            QueryDefinition def = new CaseQueryDefinition();
            def.Configuration.OnlyForOData = true;
            if (filter != string.Empty)
            {
                try
                {
                    Element<Filter> parsedFilters = _parser.Parse(filter);

                    if (parsedFilters.Type == "BinaryOperator")
                    {
                        #region Code to process filters like .../Cases?$filter=workitems/state eq 'Completed'

                        // The left child's children are the path tokens. The right child must be a
                        // constant, or the cast throws and is wrapped by the catch below.
                        var variables = parsedFilters.Children[0].Children;
                        var operatorValue = ((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString();

                        // Handles "workitems/<field>" paths, where the last path token selects the
                        // task parameter. A last token matching no case adds nothing, but the
                        // definition is still returned.
                        if (variables != null && variables[0].Token == "workitems" && variables[1].Token == "/")
                        {
                            switch (variables[variables.Count - 1].Token)
                            {
                                case "id":
                                    // A non-numeric value throws here and reaches the caller as
                                    // NotHandledParamException.
                                    def.AddExactSearchParameter(EQueryEngineInternalParam.TaskId, Convert.ToInt32(operatorValue));
                                    break;

                                case "taskName":
                                    throw new NotHandledParamException("Task name query parameter not supported");

                                case "solutionDate":
                                    throw new NotHandledParamException("Task solution date query parameter not supported");

                                case "state":
                                    var utils = new Util();
                                    // The state text from the filter, e.g. 'Completed', is turned
                                    // by GetStateName into the value stored for TaskState.
                                    var indexValue = utils.GetStateName(operatorValue);

                                    def.AddExactSearchParameter(EQueryEngineInternalParam.TaskState, indexValue);
                                    break;
                            }

                            return def;
                        }

                        #endregion Code to process filters like .../Cases?$filter=workitems/state eq 'Completed'

                        #region parameters as it is query engine filter

                        // Here the left child's own token names the field, and the cases list the
                        // aliases accepted for each case parameter.
                        string token = parsedFilters.Children[0].Token;

                        switch (token)
                        {
                            case "id":
                            case "Id":
                            case "@Id":
                            case "idCase":
                            case "IdCase":
                            case "@IdCase":
                                def.AddExactSearchParameter(EQueryEngineInternalParam.CaseId, Convert.ToInt32(((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString()));
                                break;

                            case "caseNumber":
                            case "@CaseNumber":
                            case "@CaseRadNumber":
                                def.AddExactSearchParameter(EQueryEngineInternalParam.CaseNumber, ((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString());
                                break;

                            case "solutionDate":
                            case "@SolutionDate":
                                ManageDateFiltersProcessDataEntity(def, "solutionDate", ((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString(), parsedFilters.Token);
                                break;

                            case "creationDate":
                            case "@CreationDate":
                                ManageDateFiltersProcessDataEntity(def, "creationDate", ((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString(), parsedFilters.Token);
                                break;

                            case "estimatedSolutionDate":
                            case "@EstimatedSolutionDate":
                                ManageDateFiltersProcessDataEntity(def, "estimatedSolutionDate", ((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString(), parsedFilters.Token);
                                break;

                            case "closed":
                            case "@Closed":
                                bool value = Convert.ToBoolean(((ConstantElement<Filter>)parsedFilters.Children[1]).Value.ToString());
                                // True adds two exact CaseState values, Completed and Aborted. In
                                // the else branch value is false, so it adds Running.
                                if (value)
                                {   // Completed or aborted
                                    def.AddExactSearchParameter(EQueryEngineInternalParam.CaseState, "Completed");
                                    def.AddExactSearchParameter(EQueryEngineInternalParam.CaseState, "Aborted");
                                }
                                else // running
                                    def.AddExactSearchParameter(EQueryEngineInternalParam.CaseState, (value) ? "Completed" : "Running");
                                break;

                            case "processName":
                            case "@ProcessName":
                                throw new NotHandledParamException("Case process Name query parameter not supported");

                            default:

                                // Unknown fields are accepted only with putParameterAsItComes and
                                // "eq". The path is the variable tokens joined, prefixed with the
                                // related name and a dot, e.g. "Proc" and "Amount" give
                                // "Proc.Amount".
                                if (putParameterAsItComes)
                                {
                                    if (parsedFilters.Token == "eq")
                                    {
                                        var fieldName = string.Empty;
                                        GetXpathFromElementFilter(parsedFilters.Children, ref fieldName);
                                        var fieldPath = !String.IsNullOrEmpty(relatedPVToProcessEntityAttribName) ? relatedPVToProcessEntityAttribName + "." + fieldName : fieldName;

                                        // Passes the constant's Value object itself, not its
                                        // string form.
                                        def.AddExactSearchParameter(fieldPath, ((ConstantElement<Filter>)parsedFilters.Children[1]).Value);
                                    }
                                    else
                                    {
                                        throw new NotHandledParamException("Case Query parameter not supported");
                                    }
                                }
                                else
                                {
                                    throw new NotHandledParamException("Case Query parameter not supported");
                                }
                                break;
                        }

                        #endregion parameters as it is query engine filter
                    }
                    else if (parsedFilters.Type == "XPath")
                    {
                        // Each entry of the list is passed on in list order, including the
                        // parenthesis markers.
                        var filterParms = _filterToParamVoList.GetParameters(filter, true);
                        filterParms.ForEach(p =>
                        {
                            AddParamToQueryDefinition(def, relatedPVToProcessEntityAttribName, p);
                        });
                    }
                    else
                    {
                        throw new NotHandledParamException("Operator not supported");
                    }
                }
                catch (Exception ex)
                {
                    // Every exception, including the NotHandledParamExceptions thrown above, is
                    // rethrown as a new NotHandledParamException that keeps its message and its
                    // inner exception.
                    throw new NotHandledParamException(ex.Message, ex.InnerException);
                }
            }

            return def;
        }

        /// <summary>
        /// Depth-first over the tree, this appends the tokens of childless elements whose Type is
        /// null or "Variable". Constants are skipped, and no separator is added between tokens.
        /// </summary>
        private void GetXpathFromElementFilter(List<Element<Filter>> parsedFiltersChildren, ref string xpath)
        {
            foreach (Element<Filter> filterElement in parsedFiltersChildren)
            {
                if (filterElement.Children != null)
                {
                    GetXpathFromElementFilter(filterElement.Children, ref xpath);
                }
                else if (filterElement.Type == null || filterElement.Type == "Variable")
                {
                    xpath = xpath + filterElement.Token;
                }
            }
        }

        /// <summary>
        /// Time values are rejected first. Then "eq" makes an exact match, "ge" sets the lower
        /// bound and "le" the upper bound of a between search, and any other operator throws.
        /// </summary>
        private void ManageDateFiltersProcessDataEntity(QueryDefinition queryDefinition, string fieldName, string value, string @operator)
        {
            if (TimeHasbeenSpecified(value)) throw new NotHandledParamException("Time not supported by query engine");

            switch (@operator)
            {
                case "eq":
                    queryDefinition.AddExactSearchParameter(GetInternalParamByFieldName(fieldName), _dateForQueryEngineUtil.GetDateForQueryEngine(value));
                    break;

                case "ge":
                    queryDefinition.AddBetweenParameterFrom(GetInternalParamByFieldName(fieldName), _dateForQueryEngineUtil.GetDateForQueryEngine(value));
                    break;

                case "le":

                    queryDefinition.AddBetweenParameterTo(GetInternalParamByFieldName(fieldName), _dateForQueryEngineUtil.GetDateForQueryEngine(value));
                    break;

                default:
                    throw new NotHandledParamException("Date operator not supported");
            }
        }

        private bool TimeHasbeenSpecified(string value)
        {
            // Any capital T counts, as in the ISO form with a time part.
            return value.Contains("T");
        }

        /// <summary>
        /// Maps a field name to its query-engine index. Within this class it is called only with
        /// the three date names.
        /// </summary>
        private EQueryEngineInternalParam GetInternalParamByFieldName(string fieldName)
        {
            switch (fieldName)
            {
                case "creationDate":
                    return EQueryEngineInternalParam.CaseCreationDateIndex;

                case "estimatedSolutionDate":
                    return EQueryEngineInternalParam.CaseEstimatedSolDateIndex;

                case "solutionDate":
                    return EQueryEngineInternalParam.CaseSolutionDateIndex;

                case "closed":
                    return EQueryEngineInternalParam.CaseState;

                default:
                    // A plain Exception, which the catch in ProcessFilter turns into
                    // NotHandledParamException.
                    throw new Exception("Field not supported");
            }
        }

        private void AddParamToQueryDefinition(QueryDefinition def, string relatedPVToProcessEntityAttribName, ParamVO p)
        {
            // Without a related name the xpath is used on its own.
            string fieldFullPath = p.xpath;
            if (relatedPVToProcessEntityAttribName != null)
            {
                fieldFullPath = relatedPVToProcessEntityAttribName + "." + p.xpath;
            }

            // "Approx" comes from the "contains" mapping in FilterToParamVoList and is searched
            // case-insensitively. Every other search type becomes an exact search.
            if (p.searchType == "Approx")
            {
                const bool caseInsensitive = true;
                def.AddApproxSearchParameter(fieldFullPath, p.value, caseInsensitive);
            }
            else
            {
                def.AddExactSearchParameter(fieldFullPath, p.value);
            }
        }

        /// <summary>
        /// Wraps the trimmed text in double quotes so Json.NET reads it as a JSON string and
        /// deserializes it to DateTime. Blank input or any failure gives null.
        /// </summary>
        public DateTime? GetISO8601Date(string dateAsISO8601String)
        {
            if (!string.IsNullOrWhiteSpace(dateAsISO8601String))
            {
                try
                {
                    dateAsISO8601String = "\"" + dateAsISO8601String.Trim() + "\"";

                    return Newtonsoft.Json.JsonConvert
                        .DeserializeObject<DateTime>(dateAsISO8601String);
                }
                catch
                {
                    // ignored
                }
            }
            return null;
        }
    }
}
