/*
 * Adds one fixed header, given as name and value, to the responses of the Web API actions it
 * decorates, both when the action completes and when it throws. Each pipeline call builds a fresh
 * nested filter holding the same pair and hands the work to it, so the attribute itself keeps only
 * the two read-only strings.
 */
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace PrivaTo.Rest.Controllers.ControllerUtil
{
    public class CustomHeaderAttribute : FilterAttribute, System.Web.Http.Filters.IActionFilter, System.Web.Http.Filters.IFilter, System.Web.Http.Filters.IExceptionFilter
    {
        private readonly string _key;
        private readonly string _value;

        public CustomHeaderAttribute(string key, string value)
        {
            _key = key;
            _value = value;
        }

        public System.Threading.Tasks.Task<HttpResponseMessage> ExecuteActionFilterAsync(HttpActionContext actionContext, System.Threading.CancellationToken cancellationToken, System.Func<System.Threading.Tasks.Task<HttpResponseMessage>> continuation)
        {
            // ActionFilterAttribute's own ExecuteActionFilterAsync runs the continuation and then
            // OnActionExecuted, the only hook overridden here, so the header is added after the
            // action has produced its response.
            IActionFilter customHeader = new CustomHeaderAction(_key, _value);
            return customHeader.ExecuteActionFilterAsync(actionContext, cancellationToken, continuation);
        }

        public System.Threading.Tasks.Task ExecuteExceptionFilterAsync(HttpActionExecutedContext actionExecutedContext, System.Threading.CancellationToken cancellationToken)
        {
            IExceptionFilter customHeader = new CustomHeaderException(_key, _value);
            return customHeader.ExecuteExceptionFilterAsync(actionExecutedContext, cancellationToken);
        }

        private class CustomHeaderAction : ActionFilterAttribute
        {
            private readonly string _key;
            private readonly string _value;

            internal CustomHeaderAction(string key, string value)
            {
                _key = key;
                _value = value;
            }

            public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
            {
                // With no response there is nothing to tag; a throwing action takes the exception
                // path instead.
                if (actionExecutedContext.Response != null)
                {
                    // The header goes on the content headers when the response has Content, and
                    // on the response headers otherwise.
                    if (actionExecutedContext.Response.Content != null)
                    {
                        actionExecutedContext.Response.Content.Headers.Add(_key, _value);
                    }
                    else
                    {
                        // TryAddWithoutValidation skips header-name checks and returns false
                        // instead of throwing when the header is refused.
                        actionExecutedContext.Response.Headers.TryAddWithoutValidation(_key, _value);
                    }
                }
            }
        }

        private class CustomHeaderException : ExceptionFilterAttribute
        {
            private readonly string _key;
            private readonly string _value;

            internal CustomHeaderException(string key, string value)
            {
                _key = key;
                _value = value;
            }

            public override void OnException(HttpActionExecutedContext context)
            {
                if (context.Response == null)
                {
                    // When no earlier step set a response, a 500 response carrying the exception
                    // is built, which also gives it the Content that the header step below relies
                    // on.
                    context.Response = context.Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, context.Exception);
                }

                // Unlike the action path, the header always goes on the content headers here.
                context.Response.Content.Headers.Add(_key, _value);
            }
        }
    }
}
