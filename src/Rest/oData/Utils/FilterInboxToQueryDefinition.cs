/*
 * Translates an OData-style filter string into a query-engine QueryDefinition for case or entity
 * searches. ProcessFilter picks the kind of definition, parses the text with one shared
 * FilterParser, and EvaluateFilter sends each node, by its Type, to handlers for logical, binary
 * and string-function nodes. Every handler resolves the field path through GetFilterXPath and
 * GetQueryEngineInternalParam before adding search parameters to the same definition. Only "and"
 * chains, eq, ge, le, Contains and StartsWith add parameters. Several other operators throw
 * NotHandledOperatorException, and nodes that match no branch are skipped without error.
 */
using PrireNor.WFES.ProcessEngine;

namespace PrivaTo.Rest.oData.Utils
{
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata.Workportal.CustomColumns;
    using Prirenor.oData.Core.Query.Actions.Parsers;
    using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
    using PrireNor.Defs.AppDomains.Interfaces;
    using PrireNor.Defs.Context;
    using PrireNor.Defs.QueryEngine;
    using PrireNor.Render.CaseList;
    using PrireNor.Web.Interfaces.PAL;
    using PrireNor.Web.Interfaces.QueryEngine.Model;
    using PrivaTo.Rest.oData.Exceptions;
    using System;
    using System.Linq;

    /// <inheritdoc/>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class FilterInboxToQueryDefinition : IFilterInboxToQueryDefinition
    {
        /// <summary>
        /// The _parser.
        /// </summary>
        private FilterParser _parser;
        /// <summary>
        /// Used only by ProcessParam, to turn a process GUID into a workflow class id.
        /// </summary>
        private readonly IProcessEngineManager _processEngineManager;

        /// <summary>
        /// Used while handling eq for entity queries, to look up an attribute's data type.
        /// </summary>
        private readonly IBACEntityManagerUtilServices _entityManagerUtil;
        /// <summary>
        /// Reformats the string form of an entity date attribute value before it is added as a
        /// parameter.
        /// </summary>
        private readonly IDateForQueryEngineUtil _dateForQueryEngineUtil;
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterInboxToQueryDefinition"/> class.
        /// </summary>
        public FilterInboxToQueryDefinition(IProcessEngineManager processEngineManager, IBACEntityManagerUtilServices entityManagerUtil, IDateForQueryEngineUtil dateForQueryEngineUtil)
        {
            // One parser is created here and reused by every ProcessFilter call on this singleton
            // instance.
            _parser = new FilterParser();
            _processEngineManager = processEngineManager;
            _entityManagerUtil = entityManagerUtil;
            _dateForQueryEngineUtil = dateForQueryEngineUtil;
        }

        /// <inheritdoc/>
        public QueryDefinition ProcessFilter(string filter, int idEntity = 0)
        {
            QueryDefinition def;
            // A positive idEntity selects an entity query, and zero or a negative value selects a
            // case query. The same value later decides whether entity attribute types are checked.
            if (idEntity > 0)
            {
                def = new EntityQueryDefinition(idEntity);
            }
            else
            {
                def = new CaseQueryDefinition();
            }
            // An empty filter yields a definition with no search parameters. Only the exact empty
            // string takes this shortcut.
            if (filter == string.Empty)
            {
                return def;
            }
            var filtersList = _parser.Parse(filter);

            // The parsed tree is walked once, and each handler adds its parameters to def.
            this.EvaluateFilter(filtersList, idEntity, ref def);
            return def;
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="parsedFilters">The parsed filters.</param>
        /// <param name="idEntity"></param>
        /// <param name="def"></param>
        private void EvaluateFilter(Element<Filter> parsedFilters, int idEntity, ref QueryDefinition def)
        {
            var type = parsedFilters.Type;
            // Unary nodes go to the same handler as logical ones, where only "and" is accepted, so
            // a unary not throws.
            if (type.Equals("UnaryOperator") || type.Equals("LogicalOperator"))
            {
                this.OperatorLogical(parsedFilters, idEntity, ref def);
            }
            else if (type.Equals("BinaryOperator"))
            {
                this.BinaryOperator(parsedFilters, idEntity, ref def);
            }
            else if (type.Equals("Function") && parsedFilters.Children[2].Children[2].Type.Equals("String"))
            {
                // Only function nodes whose arguments child (index 2) holds a String constant at
                // its own index 2 reach here. Other functions are ignored.
                this.StringFunctions(parsedFilters, ref def);
            }
        }

        /// <summary>
        /// Methods with parameters
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="idEntity"></param>
        /// <param name="def"></param>
        private void BinaryOperator(Element<Filter> parsedFilters, int idEntity, ref QueryDefinition def)
        {
            // entityFlag keeps null comparisons in entity queries away from OperatorWithNull. In
            // entity queries "field eq null" therefore reaches OperatorEqOrNe, with the value set
            // to the string "null".
            var entityFlag = idEntity > 0;
            var token = parsedFilters.Token;
            // Checked first, so a null right operand takes precedence over the eq/ne test.
            if (parsedFilters.Children[1].Token.Equals("null") && !entityFlag)
            {
                this.OperatorWithNull(parsedFilters, ref def);
            }
            else if ((token.Equals("eq") || token.Equals("ne")))
            {
                this.OperatorEqOrNe(parsedFilters, idEntity, ref def);
            }
            else if (parsedFilters.Children[1].Type.Equals("Number") || parsedFilters.Children[1].Type.Equals("DateTime"))
            {
                // Remaining operators are handled only when the right operand is a Number or
                // DateTime literal. Other right operands are skipped without error.
                this.ComparisonOperatorsNumbers(parsedFilters, ref def);
            }
        }


        /// <summary>
        /// Methods with null as a parameter
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="def"></param>
        /// <exception cref="NotHandledOperatorException">the operator is not</exception>
        private void OperatorWithNull(Element<Filter> parsedFilters, ref QueryDefinition def)
        {
            var token = parsedFilters.Token;
            object value = null;
            // The key is resolved before the switch, so an unsupported field name throws
            // NotHandledParamException ahead of the operator error.
            var xpath = this.GetFilterXPath(parsedFilters.Children[0]);
            var key = this.GetQueryEngineInternalParam(xpath, ref value);
            // Every token ends in NotHandledOperatorException, so null comparisons in case queries
            // never add parameters.
            switch (token)
            {
                case "eq":
                    throw new NotHandledOperatorException("eq null operator not supported");
                case "ne":
                    throw new NotHandledOperatorException("ne null operator not supported");
                // not supported operators
                default:
                    throw new NotHandledOperatorException("operator not supported");
            }
        }

        /// <summary>
        /// Method with equality operator
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="idEntity"></param>
        /// <param name="def"></param>
        private void OperatorEqOrNe(Element<Filter> parsedFilters, int idEntity, ref QueryDefinition def)
        {
            object value = null;
            // A constant right operand supplies its parsed value, and a bare null variable becomes
            // the text "null". Any other operand leaves value null.
            if (parsedFilters.Children[1] is ConstantElement<Filter> filter)
            {
                value = filter.Value;
            }
            else
            {
                if (parsedFilters.Children[1].Type == "Variable" && parsedFilters.Children[1].Token == "null")
                {
                    value = "null";
                }
            }
            
            var xpath = this.GetFilterXPath(parsedFilters.Children[0]);
            // Resolving the key may also replace value; for example, a process GUID becomes a
            // workflow class id.
            var key = this.GetQueryEngineInternalParam(xpath, ref value);
            var token = parsedFilters.Token;
            
            // For entity queries, a key other than "id" that does not start with "@" is treated as
            // an entity attribute, and its type is looked up through the entity GUID.
            if (idEntity > 0 && key != "id" && !key.StartsWith("@"))
            {
                var entityGuid = _entityManagerUtil.GetEntityGuid(idEntity);
                var dataType = _entityManagerUtil.GetAttribType(entityGuid, key);
                if (dataType == Prirenor.DA.Defs.EDataType.DateTime || dataType == Prirenor.DA.Defs.EDataType.SmallDateTime)
                {
                    // value.ToString() needs a non-null value here.
                    value = _dateForQueryEngineUtil.GetDateForQueryEngine(value.ToString());
                }
            }

            switch (token)
            {
                case "eq":
                    // A task state value is first mapped to its state name, and that name is added
                    // as an exact match.
                    if (key.Equals("Case_CurrentTask_State") && value != null)
                    {
                        var query = new PrireNor.Web.Services.Rest.QueryHandler.Util.Util();
                        var st = query.GetStateName(value.ToString());
                        def.AddExactSearchParameter(EQueryEngineInternalParam.Case_CurrentTask_State, st);
                    }
                    else if (key.Equals("Case_CreatorUser_UserName") && value != null)
                    {
                        // The creator user name is added as an approximate match rather than an
                        // exact one.
                        def.AddApproxSearchParameter(key, value);
                    }
                    else if (key.Equals("Case_State") && value is bool)
                    {
                        // For a boolean Case_State value, true adds two exact matches, Completed
                        // and Aborted, and false adds Running.
                        bool cancelParameter = Convert.ToBoolean(value);
                        if (cancelParameter)
                        {
                            def.AddExactSearchParameter(EQueryEngineInternalParam.Case_State, "Completed");
                            def.AddExactSearchParameter(EQueryEngineInternalParam.Case_State, "Aborted");
                        }
                        else
                        {
                            // cancelParameter is always false in this branch, so the value added
                            // is Running.
                            def.AddExactSearchParameter(EQueryEngineInternalParam.Case_State, cancelParameter ? "Completed" : "Running");
                        }
                    }
                    else
                    {
                        // Any other key becomes an exact match with whatever value was resolved,
                        // null included.
                        def.AddExactSearchParameter(key, value);
                    }

                    break;
                case "ne":
                    // ne always throws, so only eq adds parameters in this method.
                    throw new NotHandledOperatorException("ne operator not supported");
            }
        }

        /// <summary>
        /// Gets the filter x path.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Returns filter x path</returns>
        private string GetFilterXPath(Element<Filter> element)
        {
            var xPath = string.Empty;
            // A node with its own token is used as it stands. Otherwise the tokens of its
            // descendants are joined in order, recursing into children that have children; for
            // example, leaf tokens "a", "/", "b" give "a/b".
            if (element.Token != null)
            {
                xPath = element.Token;
            }
            else
            {
                foreach (var child in element.Children)
                {
                    if (child.Children != null && child.Children.Count > 0)
                    {
                        xPath += this.GetFilterXPath(child);
                    }
                    else
                    {
                        xPath += child.Token;
                    }
                }
            }

            return xPath;
        }

        /// <summary>
        /// Methods with .contans, .startsWith or .endsWith functions
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="def"></param>
        /// <exception cref="NotHandledOperatorException">operator token is not supported</exception>
        private void StringFunctions(Element<Filter> parsedFilters, ref QueryDefinition def)
        {
            // all string functions has the field name and value
            var token = parsedFilters.Token;
            // Within the arguments, index 0 is the field and index 2 the constant, and index 1 is
            // skipped. The cast throws InvalidCastException if that argument is not a
            // ConstantElement.
            var filter = (ConstantElement<Filter>)parsedFilters.Children[2].Children[2];
            var value = filter.Value;
            var xpath = this.GetFilterXPath(parsedFilters.Children[2].Children[0]);
            var key = this.GetQueryEngineInternalParam(xpath, ref value);
            switch (token)
            {
                // supported operators
                case "Contains":
                    // Contains adds an approximate match using the default options of
                    // AddApproxSearchParameter.
                    def.AddApproxSearchParameter(key, value);
                    break;
                case "StartsWith":
                    // StartsWith differs from Contains only by passing false as the third
                    // argument.
                    def.AddApproxSearchParameter(key, value, false);
                    break;
                // not supported operators
                case "EndsWith":
                    throw new NotHandledOperatorException("EndsWith operator not supported");
                default:
                    throw new NotHandledOperatorException("operator not supported");
            }
        }

        /// <summary>
        /// Methods with logical operatos
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="idEntity"></param>
        /// <param name="def"></param>
        private void OperatorLogical(Element<Filter> parsedFilters, int idEntity, ref QueryDefinition def)
        {
            var token = parsedFilters.Token;
            switch (token)
            {
                case "and":
                    // Each child is evaluated into the same definition, so all conditions of an
                    // and-chain build up as parameters. Children that match no handler add
                    // nothing.
                    foreach (var child in parsedFilters.Children)
                    {
                        this.EvaluateFilter(child, idEntity, ref def);
                    }

                    break;

                // not and or are rejected, so only conjunctions of conditions can be expressed.
                case "not":
                    throw new NotHandledOperatorException("not operator not supported");

                case "or":
                    throw new NotHandledOperatorException("or operator not supported");
                default:
                    throw new NotHandledOperatorException("operator not supported");
            }
        }

        /// <summary>
        /// Operators gt, ge, lt, le
        /// </summary>
        /// <param name="parsedFilters">parseed filters</param>
        /// <param name="def"></param>
        /// <exception cref="NotHandledOperatorException">Operator is not supported</exception>
        private void ComparisonOperatorsNumbers(Element<Filter> parsedFilters, ref QueryDefinition def)
        {
            var token = parsedFilters.Token;
            // The right operand must be a constant element; otherwise the cast throws
            // InvalidCastException.
            var filter = (ConstantElement<Filter>)parsedFilters.Children[1];
            var value = filter.Value;
            var xpath = this.GetFilterXPath(parsedFilters.Children[0]);
            var key = this.GetQueryEngineInternalParam(xpath, ref value);

            switch (token)
            {
                case "gt":
                    // Strict comparisons are rejected; only the inclusive ge and le are supported.
                    throw new NotHandledOperatorException("Greater than operator not supported");

                case "lt":
                    throw new NotHandledOperatorException("Less than operator not supported");
                case "ge":
                    // ge sets the from bound and le sets the to bound for the key, so "x ge 1 and
                    // x le 5" supplies both ends of a between parameter.
                    def.AddBetweenParameterFrom(key, value);
                    break;
                case "le":
                    def.AddBetweenParameterTo(key, value);
                    break;
                default:
                    throw new NotHandledOperatorException("operator not supported");
            }
        }

        /// <summary>
        /// Gets query engine internal param from data table
        /// </summary>
        /// <param name="caseCriteria">criteria value</param>
        /// <param name="value">param value</param>
        /// <returns>the criteria key</returns>
        private string GetQueryEngineInternalParam(string caseCriteria, ref object value)
        {
            EQueryEngineInternalParam param;

            // Known field names are mapped to internal parameters, and several aliases share one.
            // For example, caseNumber, @CaseNumber and @CaseRadNumber all map to Case_Number, and
            // closed, @Closed and @CaseState all map to Case_State.
            switch (caseCriteria)
            {
                case "id":
                    param = EQueryEngineInternalParam.Case_IdCase;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@IdCase":
                    param = EQueryEngineInternalParam.Task_IdCase;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "caseNumber":
                case "@CaseNumber":
                case "@CaseRadNumber":
                    param = EQueryEngineInternalParam.Case_Number;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@CreationDate":
                    param = EQueryEngineInternalParam.Case_CreationDate;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@SolutionDate":
                    param = EQueryEngineInternalParam.Case_SolutionDate;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@EstimatedSolutionDate":
                    param = EQueryEngineInternalParam.Task_EstimatedSolutionDate;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@GuidProcess":
                    param = EQueryEngineInternalParam.Task_IdWFClass;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@TaskState":
                    param = EQueryEngineInternalParam.Case_CurrentTask_State;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@ExpirationDate":
                    param = EQueryEngineInternalParam.Task_ExpirationDate;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@CaseState":
                    param = EQueryEngineInternalParam.Case_State;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "closed":
                case "@Closed":
                    param = EQueryEngineInternalParam.Case_State;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "createdbyme":
                    param = EQueryEngineInternalParam.Case_CreatorUser_UserName;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "worked":
                    param = EQueryEngineInternalParam.Case_WorkedBy_Id;
                    this.ProcessParam(param, ref value);
                    return QueryEngineInternalXPathManager.AsXPath(param);
                case "@HasSummaryForm":
                case "@ProcessType":
                case "@Process":
                case "@TaskDisplayName":
                case "@IdWorkFlow":
                case "@CurrentUserFullName":
                case "@CurrentUserLocation":
                case "@CurrentUserUsername":
                case "@IdWorkItem":
                case "@IdTaskType":
                case "@ProcessDisplayName":
                case "@Category":
                    // These names are recognised but unsupported, and each throws
                    // NotHandledParamException.
                    throw new NotHandledParamException("Query parameter not supported");
            }

            // Names not listed are returned unchanged as the key, with value untouched, which is
            // how entity attribute names pass through.
            return caseCriteria;
        }

        private void ProcessParam(EQueryEngineInternalParam param, ref object value)
        {
            // Only Task_IdWFClass changes value. The value is parsed with Guid.Parse, which throws
            // FormatException for non-GUID text, and is replaced by the id that the process engine
            // manager returns.
            if (param == EQueryEngineInternalParam.Task_IdWFClass)
                value = this._processEngineManager.GetIdWfClass(Guid.Parse(value.ToString()));
        }
    }
}
