/*
 * Route handler that dispatches to controllers and, when the result is a 404 carrying an
 * HttpError, rewrites each single-quoted absolute URI in the error message down to its quoted
 * local path. The message is scanned for quoted spans. Each span is unquoted and parsed, and a
 * successful parse replaces the span with its path.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using PrireNor.Defs.Extensions;

namespace PrivaTo.Rest.Configuration
{
    public class MessageHandler404 : DelegatingHandler
    {
        public MessageHandler404(HttpConfiguration httpConfiguration)
        {
            // Setting the dispatcher as the inner handler makes this usable as a per-route handler
            // that still reaches the controllers.
            InnerHandler = new HttpControllerDispatcher(httpConfiguration);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                HttpError content;

                if (response.TryGetContentValue(out content))
                {
                    content.Message = ReplaceMessageUrl(content.Message);
                }
            }

            return response;
        }

        private string ReplaceMessageUrl(string message)
        {
            // The match is non-greedy, so each span runs from one quote to the next, and a message
            // with two quoted URIs yields two matches.
            var pattern = @"\'.*?\'";
            foreach (Match match in Regex.Matches(message, pattern, RegexOptions.IgnoreCase))
            {
                string httpsStringProtocol = UrlGetPath(match.Groups[0].Value);
                // Example: a quoted absolute URI with path /api/foo and a query string becomes
                // '/api/foo', dropping the scheme, host and query. Replace swaps every occurrence
                // of that span in the message.
                if (httpsStringProtocol.Length > 0) message = message.Replace(match.Groups[0].Value, httpsStringProtocol);
            }
            return message;
        }

        private string DeleteQuotes(string value)
        {
            // Every match of the pattern has at least two characters, the quotes, and this strips
            // the first and last.
            if (value.Length > 0)
                return value.Substring(1, value.Length - 2);
            else
                return value;
        }

        private string UrlGetPath(string value)
        {
            System.Uri uriResult;
            if (System.Uri.TryCreate(DeleteQuotes(value), System.UriKind.Absolute, out uriResult))
            {
                return "'" + uriResult.LocalPath?.EncodeJson() + "'";
            }

            // A span that is not an absolute URI comes back unchanged, so the Replace in
            // ReplaceMessageUrl leaves the message as it was.
            return value;
        }
    }
}
