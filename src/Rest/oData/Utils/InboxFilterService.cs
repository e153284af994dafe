/*
 * Turns a filter query string into InboxFilterParameters. A FilterParser parses the string. Only a
 * top-level "eq" comparison whose first operand is "state" is used: its second operand, with
 * surrounding single quotes removed, becomes StateColor. Null or empty input returns default
 * parameters.
 */
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.ValueObjects;

namespace PrivaTo.Rest.oData.Utils
{
	[DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
	internal class InboxFilterService : IInboxFilterService
	{
		private FilterParser _parser;
		public InboxFilterService()
		{
			_parser = new FilterParser();
		}
		public InboxFilterParameters Transform(string filters)
		{
			InboxFilterParameters filterParams = new InboxFilterParameters();
			if (!string.IsNullOrEmpty(filters))
			{
				Element<Filter> parsedFilters = _parser.Parse(filters);
				FillFilterParameters(filterParams, parsedFilters);
			}

			return filterParams;
		}

		private void FillFilterParameters(InboxFilterParameters filterParameters, Element<Filter> parsedFilters)
		{
			// Any other filter shape, such as an "and" of several comparisons, leaves the
			// parameters unchanged.
			if (parsedFilters != null
				&& parsedFilters.Token.Equals("eq")
				&& parsedFilters.Children[0].Token.Equals("state"))
			{
				var child = parsedFilters.Children[1];
				if (child != null)
				{
					filterParameters.StateColor = RemoveQuotes(child.Token);
				}
			}
		}

		/// <summary>
		/// Removes at most one quote from each end, so 'red' becomes red, and a lone quote becomes
		/// an empty string.
		/// </summary>
		private string RemoveQuotes(string token)
		{
			if (token.StartsWith("'"))
			{
				token = token.Remove(0, 1);
			}

			if (token.EndsWith("'"))
			{
				token = token.Remove(token.Length - 1);
			}

			return token;
		}
	}
}
