/*
 * Pipeline handler that lets the rest of the chain produce a response, then stamps a fixed detail
 * text onto 400 Bad Request error bodies and returns every response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;


namespace PrivaTo.Rest.Configuration
{
    public class MessageHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                HttpError content;

                // Only responses whose content is an HttpError object are changed; other 400
                // bodies, such as plain strings, pass through as they are.
                if (response.TryGetContentValue(out content))
                {
                    content.MessageDetail = "BadRequest Error";
                }
            }

            return response;
        }
    }
}
