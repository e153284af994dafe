/*
 * Turns an OData-style filter string into query text. The injected parser splits the filter into
 * ParamVO entries, and ConvertParams renders them in order into one StringBuilder, each as path,
 * operator and value followed by its logical connector. Each entry looks one step ahead, so a
 * closing bracket is written before that entry's own connector. Empty input, an empty entry list
 * or any exception during parsing or rendering all produce an empty string instead of an error.
 */
using System.Collections.Generic;
using System.Text;
using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.oData.Utils.Filters
{
    /// <summary>
    /// Class to convert from an oData filter expression to an EntityManager query
    /// ie: state eq 'Closed' => state = 'Closed'
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class EntityFilterGenerator : IEntityFilterGenerator
    {
        IFilterToParamVoList _filterToParamVoList;

        public EntityFilterGenerator(IFilterToParamVoList filterToParamVoList)
        {
            _filterToParamVoList = filterToParamVoList;
        }

        /// <summary>
        /// Converts the filter expression from oData to a EntityManager query
        /// </summary>
        /// <param name="filter">odata filter expression</param>
        /// <returns>EntityManager query</returns>
        public string GenerateFromODataFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return string.Empty;
            }

            return ConvertParamListToEntityQuery(filter);
        }

        private string ConvertParamListToEntityQuery(string filter)
        {
            try
            {
                const bool generateCqlQuery = true;
                // Negating the constant means GetParameters always receives false here.
                var paramList = _filterToParamVoList.GetParameters(filter, !generateCqlQuery);
                if (paramList.Count == 0)
                {
                    // Fail soft
                    return string.Empty;
                }

                return ConvertParams(paramList);
            }
            catch
            {
                // Any exception discards the partly built text and yields an empty query, such as
                // Remove on a value too short to trim.
                return string.Empty;
            }
        }

        private string ConvertParams(List<ParamVO> paramList)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < paramList.Count; i++)
            {
                // The following entry, or null for the last one, is passed in so ParamToQuery can
                // look ahead for a closing bracket.
                ParamToQuery(paramList[i], sb, i + 1 >= paramList.Count ? null : paramList[i + 1]);
            }

            return sb.ToString();
        }
        
        private void ParamToQuery(ParamVO p, StringBuilder sb, ParamVO nextParam = null)
        {
            // Single quotes are stripped from the path, and a null xpath interpolates as nothing.
            sb.Append($"{p.xpath?.Replace("'", "")}");
            ResolveOperator(p, sb);

            // The bracket belongs to the next entry but is written here so it comes before this
            // entry's connector. With logicalOperator "and" this gives "state = 'Closed' ) and "
            // rather than "... and )".
            if (nextParam?.value.ToString() == ")")
            {
                sb.Append($" {nextParam.value}");
            }
            if (p.logicalOperator != null && !string.IsNullOrEmpty(p.logicalOperator))
            {
                sb.Append($" {p.logicalOperator} ");
            }
        }

        private void ResolveOperator(ParamVO p, StringBuilder sb)
        {
            // A ')' entry adds nothing here because the entry before it already wrote its bracket.
            // Any searchType not listed, including null, renders as !=.
            switch (p.searchType)
            {
                case ")":
                    break;
                case "Exact":
                    SetEquals(p, sb);
                    break;
                case "Approx":
                    SetApprox(p, sb);
                    break;
                case "startswith":
                    SetStartsWith(p, sb);
                    break;
                case "endswith":
                    SetEndsWith(p, sb);
                    break;
                case "gt":
                    SetGreaterThan(p, sb);
                    break;
                case "ge":
                    SetGreaterEqualsThan(p, sb);
                    break;
                case "lt":
                    SetLessThan(p, sb);
                    break;
                case "le":
                    SetLessEqualsThan(p, sb);
                    break;
                case "(":
                    SetOpenBrackets(p, sb);
                    break;
                default:
                    SetDifferent(p, sb);
                    break;
            }
        }

        private void SetOpenBrackets(ParamVO p, StringBuilder sb)
        {
            // The value is followed by a space, so an opening entry with no xpath yields "( "
            // before the next comparison.
            sb.Append($"{p.value} ");
        }

        private void SetLessEqualsThan(ParamVO p, StringBuilder sb)
        {
            sb.Append($" <= {p.value}");
        }

        private void SetLessThan(ParamVO p, StringBuilder sb)
        {
            sb.Append($" < {p.value}");
        }

        private void SetGreaterEqualsThan(ParamVO p, StringBuilder sb)
        {
            sb.Append($" >= {p.value}");
        }

        private void SetGreaterThan(ParamVO p, StringBuilder sb)
        {
            sb.Append($" > {p.value}");
        }

        private void SetStartsWith(ParamVO p, StringBuilder sb)
        {
            var paramValue = p.value.ToString();
            // Drops the last character so the wildcard sits inside the closing quote: 'Clo'
            // becomes " like 'Clo%'". An empty value throws.
            paramValue = paramValue.Remove(paramValue.Length - 1);

            sb.Append($" like {paramValue}%'");
        }

        private void SetEndsWith(ParamVO p, StringBuilder sb)
        {
            var paramValue = p.value.ToString();
            // Drops the first character and supplies its own opening quote: 'sed' becomes " like
            // '%sed'".
            paramValue = paramValue.Remove(0, 1);

            sb.Append($" like '%{paramValue}");
        }

        private void SetApprox(ParamVO p, StringBuilder sb)
        {
            var paramValue = p.value.ToString();
            // Drops both end characters and rewraps the rest: 'os' becomes " like '%os%'". A value
            // shorter than two characters throws.
            paramValue = paramValue.Remove(paramValue.Length - 1).Remove(0, 1);

            sb.Append($" like '%{paramValue}%'");
        }
        private void SetEquals(ParamVO p, StringBuilder sb)
        {
            sb.Append($" = {p.value}");
        }

        private void SetDifferent(ParamVO p, StringBuilder sb)
        {
            sb.Append($" != {p.value}");
        }
    }
}
