/*
 * Unit tests that run the filter and validation helpers in process, with no web host. Non-public
 * types are built by reflection through Own, and FilterToQueryDefinition is always built with a
 * fresh date helper and a fresh FilterToParamVoList through Query. Tests whose results depend on
 * date formatting set the thread's culture and UI culture, then restore both in a finally block so
 * later tests on the same thread see the culture they started with. Each test builds its own
 * objects, so no state is shared between tests.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using IDateForQueryEngineUtil = PrivaTo.Rest.oData.Utils.IDateForQueryEngineUtil;
using FilterTransformerToSQL = PrivaTo.Rest.oData.Utils.FilterTransformerToSQL;
using PrivaTo.Rest.oData.Utils.Filters;
using IFilterTransformerToJson = PrivaTo.Rest.oData.Utils.Filters.IFilterTransformerToJson;
using FilterToQueryDefinition = PrivaTo.Rest.oData.Utils.Filters.FilterToQueryDefinition;
using PrivaTo.Rest.oData.Utils.InputValidation;
using PrivaTo.Rest.oData.Utils.InputValidation.Validators;
using PrivaTo.Rest.oData.Utils.Utils;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The oData services' own rules (src/Rest/oData/Utils), in process: the filter transformers, the
    /// filter-to-query rules, the input validators, the query-engine dates and the navigation ids.
    /// </summary>
    public class ODataRulesTests
    {
        /// <summary>
        /// Creates an instance of a type from the assembly that holds IDateForQueryEngineUtil, even
        /// when the type or its constructor is not public, because the binding flags include
        /// NonPublic. GetType with true throws if the name is not found, so a misspelt type name
        /// fails the test at once instead of giving null. The args must match one constructor's
        /// parameters; the binder and culture arguments are null, so the default binder picks that
        /// constructor.
        /// </summary>
        private static T Own<T>(string typeName, params object[] args) =>
            (T)Activator.CreateInstance(typeof(IDateForQueryEngineUtil).Assembly.GetType(typeName, true), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, args, null);

        /// <summary>
        /// The date helper has no public constructor reachable from here, so it is built through
        /// Own with no arguments and cast to its interface.
        /// </summary>
        private static IDateForQueryEngineUtil Dates() => Own<IDateForQueryEngineUtil>("PrivaTo.Rest.oData.Utils.DateForQueryEngineUtil");

        // FilterTransformerToSQL: comparisons become SQL operators, "and" joins both sides, functions
        // and bad filters give "[]", no filter gives "".
        [Theory]
        [InlineData("Amount gt 100", "Amount > 100")]
        [InlineData("Amount ne 5", "Amount <> 5")]
        [InlineData("Customer eq 'Acme'", "Customer = 'Acme'")]
        [InlineData("", "")]
        public void SqlTransformerWritesTheWhere(string filter, string expected)
        {
            // Trim is applied because the transformer's text may carry surrounding spaces; only
            // the operator mapping and the operands are compared. The empty filter row expects an
            // empty result, not "[]".
            Assert.Equal(expected, new FilterTransformerToSQL().Transform(filter).Trim());
        }

        [Theory]
        [InlineData("eq", "=")]
        [InlineData("ge", ">=")]
        [InlineData("LE", "<=")]
        [InlineData("mod", "%")]
        [InlineData("like", "")]
        public void SqlOperatorsMapFromODataOnes(string token, string sql)
        {
            // The "LE" row shows that the mapping ignores letter case. The "like" row shows that a
            // token with no SQL counterpart gives an empty string rather than an exception.
            Assert.Equal(sql, new FilterTransformerToSQL().GetSQLOperator(token));
        }

        // FilterTransformerToJson (Filters): an "any" lambda with "and" of "eq" comparisons gives the
        // query-engine parameters; anything else (a bare comparison, "or") gives "[]".
        [Theory]
        [InlineData("", "[]")]
        [InlineData("Amount eq 5", "[]")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' or p/value eq 'Acme')", "[]")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value eq 'Acme')", "[{\"logicalOperator\":null,\"value\":\"Acme\",\"xpath\":\"Customer\",\"searchType\":\"Exact\"}]")]
        public void JsonTransformerNeedsALambda(string filter, string expected)
        {
            // This is the transformer from the Filters namespace; it takes a FilterToParamVoList
            // as its only constructor argument and uses it to turn the lambda into parameters. The
            // expected JSON lists logicalOperator as null and searchType as Exact for a single
            // "eq" pair.
            var transformer = Own<IFilterTransformerToJson>("PrivaTo.Rest.oData.Utils.Filters.FilterTransformerToJson", new FilterToParamVoList());
            Assert.Equal(expected, transformer.Transform(filter));
        }

        // FilterToParamVoList: an "any" lambda of "xpath eq X and value <op> V" gives one parameter; for the
        // query engine the quotes go, dates take the padded short form and only "and"/"eq"/contains pass;
        // otherwise values keep their quotes and the operator is kept.
        [Theory]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value eq 'Acme')", true, "Customer", "Acme", "Exact")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value eq 'Acme')", false, "Customer", "'Acme'", "Exact")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and contains(p/value, 'Ac'))", true, "Customer", "Ac", "Approx")]
        [InlineData("parameters/any(p: p/xpath eq 'Created' and p/value eq '2026-11-02')", true, "Created", "11/02/2026", "Exact")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value ne 'Acme')", false, "Customer", "'Acme'", "ne")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' or p/value eq 'Acme')", false, "Customer", "'Acme'", "Exact")]
        public void LambdaFiltersBecomeParameters(string filter, bool queryEngine, string xpath, string value, string searchType)
        {
            // Both cultures are saved before either is changed, so the finally block can put back
            // exactly what the thread had.
            var ui = Thread.CurrentThread.CurrentUICulture;
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The chained assignment gives the current culture and the UI culture the same
                // en-US instance. Under en-US, a year-month-day value becomes month/day/year with
                // two-digit parts, as in the "Created" row.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // Single throws unless exactly one parameter comes back, so each row also checks
                // that the lambda's xpath and value pair collapse into one entry. The second
                // argument picks the query-engine rules: when true, quotes are stripped and
                // contains becomes Approx. When false, the "ne" row keeps "ne" as its searchType
                // and the "or" row still yields a parameter.
                var parameter = new FilterToParamVoList().GetParameters(filter, queryEngine).Single();
                Assert.Equal(xpath, parameter.xpath);
                Assert.Equal(value, parameter.value);
                Assert.Equal(searchType, parameter.searchType);
                // No row sets a logical operator, because a single lambda yields one parameter
                // with nothing before it to join.
                Assert.Null(parameter.logicalOperator);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        [Theory]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value ne 'Acme')")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' or p/value eq 'Acme')")]
        [InlineData("parameters/all(p: p/xpath eq 'Customer' and p/value eq 'Acme')")]
        [InlineData("Customer eq 'Acme' and Amount eq 5")]
        public void QueryEngineLambdasAreStrict(string filter)
        {
            // With the query-engine flag set, a "ne" value, an "or" join, an "all" lambda and a
            // plain comparison outside any lambda all throw an ApplicationException with this
            // exact message. The same "ne" and "or" filters pass when the flag is off.
            var error = Assert.Throws<ApplicationException>(() => new FilterToParamVoList().GetParameters(filter, true));
            Assert.Equal("Is not a valid expression to build json for query engine", error.Message);
        }

        // FilterToQueryDefinition with a lambda: contains gives a case-insensitive approximate parameter,
        // eq an exact one, under the related attribute's name.
        [Theory]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and contains(p/value, 'Ac'))", "Approx", "Ac")]
        [InlineData("parameters/any(p: p/xpath eq 'Customer' and p/value eq 'Acme')", "Exact", "Acme")]
        public void LambdaFiltersSearchTheRelatedAttribute(string filter, string kind, string value)
        {
            // The related attribute name is joined to the lambda's xpath with a dot, so
            // "PurchaseOrder" and "Customer" give the name "PurchaseOrder.Customer". Kind is
            // compared as text so the row can name the enum member.
            var parameter = Query(filter, "PurchaseOrder").Parameters.Single();
            Assert.Equal("PurchaseOrder.Customer", parameter.Name);
            Assert.Equal(kind, parameter.Kind.ToString());
            Assert.Equal(value, parameter.Value);
        }

        /// <summary>
        /// The related name defaults to null and asItComes to false, so most tests pass only the
        /// filter. ProcessFilter returns the QueryDefinition whose Parameters and Configuration the
        /// tests inspect.
        /// </summary>
        private static QueryDefinition Query(string filter, string related = null, bool asItComes = false) =>
            new FilterToQueryDefinition(Dates(), new FilterToParamVoList()).ProcessFilter(filter, related, asItComes);

        // FilterToQueryDefinition: case fields map to the query engine's internal parameters, whatever
        // the comparison operator for ids; @Closed true asks for completed and aborted cases.
        [Theory]
        [InlineData("id eq 5", "Case_Id", "5")]
        [InlineData("@IdCase gt 7", "Case_Id", "7")]
        [InlineData("@CaseNumber eq '102'", null, "102")]
        [InlineData("@Closed eq false", null, "Running")]
        public void CaseFiltersBecomeExactParameters(string filter, string name, string value)
        {
            var parameter = Query(filter).Parameters.Single();
            // Rows with a null name only check the value, because the name the engine uses for the
            // case number and the closed flag is not asserted here. The "@IdCase gt 7" row maps to
            // Case_Id with value 7, which shows that the operator is ignored for ids.
            if (name != null)
            {
                Assert.Equal(name, parameter.Name);
            }
            // The value may be a number or a string, so it is turned into text with the invariant
            // culture before the comparison. A "@Closed eq false" filter becomes the value
            // "Running".
            Assert.Equal(value, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ClosedCasesAreCompletedOrAborted()
        {
            var definition = Query("@Closed eq true");
            // A true closed flag marks the definition as being for OData only. It gives two
            // parameters, Completed then Aborted, in that order, because the array comparison is
            // ordered.
            Assert.True(definition.Configuration.OnlyForOData);
            Assert.Equal(new[] { "Completed", "Aborted" }, definition.Parameters.Select(p => (string)p.Value).ToArray());
        }

        // Unknown fields pass only with putParameterAsItComes and "eq", prefixed by the related attribute.
        [Fact]
        public void OtherFieldsPassAsTheyComeWhenAsked()
        {
            // The third argument, asItComes, lets an unknown field through. Its name is prefixed
            // with the related attribute, and the quotes around its value are removed.
            var parameter = Query("Customer eq 'Acme'", "PurchaseOrder", true).Parameters.Single();
            Assert.Equal("PurchaseOrder.Customer", parameter.Name);
            Assert.Equal("Acme", Convert.ToString(parameter.Value));
        }

        // FilterToQueryDefinition's refusals: each surfaces as NotHandledParamException with its reason.
        [Theory]
        [InlineData("processName eq 'x'", false, "Case process Name query parameter not supported")]
        [InlineData("Customer eq 'Acme'", false, "Case Query parameter not supported")]
        [InlineData("Customer ne 'Acme'", true, "Case Query parameter not supported")]
        [InlineData("workitems/taskName eq 'Ship'", false, "Task name query parameter not supported")]
        [InlineData("creationDate eq 2026-11-02T10:00:00", false, "Time not supported by query engine")]
        [InlineData("creationDate gt 2026-11-02", false, "Date operator not supported")]
        public void UnsupportedFiltersAreRefused(string filter, bool asItComes, string reason)
        {
            // ThrowsAny accepts any exception type, and the next assertion checks it by its simple
            // type name, so the exception's namespace does not matter. The "ne" row with asItComes
            // true shows that pass-through accepts only "eq". A date with a time of day and a "gt"
            // date comparison are each refused with their own message.
            var error = Assert.ThrowsAny<Exception>(() => Query(filter, null, asItComes));
            Assert.Equal("NotHandledParamException", error.GetType().Name);
            Assert.Equal(reason, error.Message);
        }

        // Dates: ge and le give the two ends of a range on the creation date, in the query engine's
        // padded short-date form.
        [Fact]
        public void DateFiltersGiveRangeEnds()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // "ge" fills only the start of the range, in Value, and leaves To null. The time
                // is filled with zeros because the filter gives only a day.
                var from = Query("creationDate ge 2026-03-07").Parameters.Single();
                Assert.Equal("03/07/2026 00:00:00", from.Value);
                Assert.Null(from.To);
                // Both "creationDate" and "@CreationDate" reach the date rule. "le" puts the end
                // of the range in To; Value is not asserted for this case.
                var to = Query("@CreationDate le 2026-11-20").Parameters.Single();
                Assert.Equal("11/20/2026 00:00:00", to.To);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        // DateForQueryEngineUtil: fractions and offsets are dropped and the parts zero-padded and
        // joined with "/", whatever the culture's date separator.
        [Theory]
        [InlineData("2026-03-07", "en-US", "03/07/2026 00:00:00")]
        [InlineData("2026-12-14T09:05:03", "en-US", "12/14/2026 09:05:03")]
        [InlineData("2026-01-02T23:59:58.750", "en-US", "01/02/2026 23:59:58")]
        [InlineData("2026-03-07T09:05:03", "de-DE", "07/03/2026 09:05:03")]
        public void QueryEngineDatesArePadded(string iso, string cultureName, string expected)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
                // The order of day and month follows the culture, but the separator is always "/".
                // Under en-US the month comes first; under de-DE the day comes first, as in
                // "07/03/2026". A fraction of a second is cut off rather than rounded, so 58.750
                // seconds gives 58.
                Assert.Equal(expected, Dates().GetDateForQueryEngine(iso));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        // Under a culture whose short date is dotted, the filter parameters keep their date too.
        [Fact]
        public void FilterDatesUnderADottedCulture()
        {
            const string filter = "parameters/any(p: p/xpath eq 'Created' and p/value eq '2026-11-02')";
            var culture = Thread.CurrentThread.CurrentCulture;
            var ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                // Under de-DE the lambda value comes out day first with slashes, and has no time
                // part, unlike GetDateForQueryEngine.
                Assert.Equal("02/11/2026", new FilterToParamVoList().GetParameters(filter, true).Single().value);
                // This is the other transformer, from the Utils namespace rather than Filters,
                // built through Own with no arguments. Its JSON must carry the same value text as
                // GetParameters.
                Assert.Contains("\"value\":\"02/11/2026\"", Own<PrivaTo.Rest.oData.Utils.IFilterTransformerToJson>("PrivaTo.Rest.oData.Utils.FilterTransformerToJson").Transform(filter));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        [Theory]
        [InlineData("2026-11-02T09:00:00Z", 2026, 11, 2)]
        [InlineData("  2026-01-31  ", 2026, 1, 31)]
        public void IsoDatesParse(string text, int year, int month, int day)
        {
            // GetISO8601Date returns a nullable date; Value throws if parsing failed. The row with
            // spaces around it shows that the text is trimmed. Only the Date part is compared, so
            // the time and the "Z" suffix play no part in the result.
            var date = new FilterToQueryDefinition(Dates(), new FilterToParamVoList()).GetISO8601Date(text).Value;
            Assert.Equal(new DateTime(year, month, day), date.Date);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not a date")]
        public void NonDatesGiveNull(string text)
        {
            // An empty string and free text both give null rather than an exception.
            Assert.Null(new FilterToQueryDefinition(Dates(), new FilterToParamVoList()).GetISO8601Date(text));
        }

        // The input validators: each kind of attribute takes the values its type can hold.
        [Theory]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.BooleanInputValidator", "true", true)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.BooleanInputValidator", "yes", false)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.IntValidator", "42", true)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.IntValidator", "3000000000", false)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.BigIntValidator", "3000000000", true)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.DecimalValidator", "abc", false)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.DateTimeValidator", "2026-11-02", true)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.DateTimeValidator", "2026-13-40", false)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.GuidValidator", "a1b2c3d4-0001-4e5f-8a9b-0c1d2e3f4a01", true)]
        [InlineData("PrivaTo.Rest.oData.Utils.InputValidation.Validators.GuidValidator", "a1b2", false)]
        public void ValidatorsCheckTheirType(string validator, string value, bool valid)
        {
            // Every validator is reached through ISecurityInputValidator. Each row is checked
            // three ways: as a bare value, against a named attribute, and against a null
            // attribute.
            var check = Own<ISecurityInputValidator>(validator);
            // The Int and BigInt rows turn on range: 3000000000 is above Int32.MaxValue
            // (2147483647), so IntValidator refuses it and BigIntValidator accepts it.
            // "2026-13-40" has month 13 and day 40, so DateTimeValidator refuses it.
            Assert.Equal(valid, check.IsValidateValue<object>(value));
            Assert.Equal(valid, check.IsValidateAttribute<object>(new CAttribute { Name = "A" }, value));
            // A null attribute is refused even for a value that passes the other two checks, so
            // the attribute check adds to the bare value check rather than relying on it.
            Assert.False(check.IsValidateAttribute<object>(null, value));
        }

        // StringInputValidator: the attribute's MaxLength bounds the text; a text pointing at a related
        // entity may hold only the allowed characters and not be just quotes.
        [Theory]
        [InlineData(5, false, "Acme", true)]
        [InlineData(3, false, "Acme", false)]
        [InlineData(0, false, "x{}|~", true)]
        [InlineData(0, true, "O'Neil & Co.", true)]
        [InlineData(0, true, "x{}|~", false)]
        [InlineData(0, true, "''", false)]
        public void StringsRespectLengthAndCharacters(int maxLength, bool related, string value, bool valid)
        {
            var check = Own<ISecurityInputValidator>("PrivaTo.Rest.oData.Utils.InputValidation.Validators.StringInputValidator");
            // When related is true, RelatedEntity is loaded from the entity manager by a seed id,
            // which turns on the character rule. A MaxLength of 0 sets no bound: "x{}|~" passes
            // without a related entity but fails with one. Of "Acme"'s four characters, a limit of
            // 5 allows them and a limit of 3 refuses them. Text made only of quotes is refused,
            // while apostrophes, "&", "." and spaces inside a name pass.
            var attribute = new CAttribute { Name = "Customer", MaxLength = maxLength, RelatedEntity = related ? CEntityManager.GetEntity(new Guid("e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02")) : null };
            Assert.Equal(valid, check.IsValidateAttribute(attribute, value));
        }

        // NavigationIdsResolver: an id that is the entity's own leads to it; the id of a collection's
        // xpath leads to the collection's right entity; an unknown id stays on the entity, also when a
        // fact relation names neither an attribute nor a fact.
        [Fact]
        public void NavigationIdsLeadToTheirTargetEntity()
        {
            // The resolver is built with two nulls; the calls below still work with them.
            var resolver = new NavigationIdsResolver(null, null);
            var orders = CEntityManager.GetEntity(new Guid("e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01"));
            // The template holds one collection xpath, "Countries", for the entity, so the id made
            // from that xpath can be resolved.
            var template = new Prirenor.Interfaces.Templates.Model.ProcessEntityTemplateXPath
            {
                EntityGuid = orders.GuidEnt,
                TemplateXPaths = { new Prirenor.Interfaces.Templates.Model.TemplateXPath { XPath = "Countries" } }
            };
            // The entity's own id resolves to the entity itself.
            Assert.Equal(orders.GuidEnt, resolver.GetTargetEntityGuid(orders.GuidEnt, orders, template));
            // The id that GenerateGuidFromXPath makes for "Countries" resolves to the entity on
            // the other side of that collection, loaded here by a seed id.
            Assert.Equal(new Guid("e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02"), resolver.GetTargetEntityGuid(resolver.GenerateGuidFromXPath("Countries"), orders, template));
            // A random id matches nothing, so the result falls back to the starting entity.
            Assert.Equal(orders.GuidEnt, resolver.GetTargetEntityGuid(Guid.NewGuid(), orders, template));
            // Adding a fact relation whose xpath names neither an attribute nor a fact must not
            // change that fallback.
            template.TemplateXPaths.Add(new Prirenor.Interfaces.Templates.Model.TemplateXPath { XPath = "Nothing", ElementType = Prirenor.Interfaces.Templates.Model.EElementType.FactRelation });
            Assert.Equal(orders.GuidEnt, resolver.GetTargetEntityGuid(Guid.NewGuid(), orders, template));
            // The same xpath always gives the same id, and the next check shows that letter case
            // changes it, so xpaths must match exactly.
            Assert.Equal(resolver.GenerateGuidFromXPath("Countries"), resolver.GenerateGuidFromXPath("Countries"));
            Assert.NotEqual(resolver.GenerateGuidFromXPath("Countries"), resolver.GenerateGuidFromXPath("countries"));
        }
    }
}
