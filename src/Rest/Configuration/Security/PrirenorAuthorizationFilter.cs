/*
 * Global authorization filter that decides, per request, whether an action may run. It fetches
 * from a global cache, or builds, an object describing the action's attributes, then passes it
 * through a fixed chain of rules. The first rule that accepts lets the request through; if none
 * accepts, an error response is set. Scope exceptions become OAuth2 JSON errors, and any other
 * exception becomes a 401 carrying the exception message.
 */
using System;
using PrireNor.Authentication.Service;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using PrireNor.Cache;
using PrivaTo.Rest.Configuration.Security.Errors;
using PrivaTo.Rest.Configuration.Security.Rules;
using PrireNor.OAuth2.Errors;
using PrireNor.OAuth2.Exceptions;
using Prirenor;

namespace PrivaTo.Rest.Configuration.Security
{
    [ExcludeFromCodeCoverage]
    internal class PrirenorAuthorizationFilter : AuthorizationFilterAttribute
    {
        private readonly IAuthenticationService _authenticationService;
        private IRuleFactory _ruleFactory;
        private IResponseError _responseError;
        private readonly IOAuth2ErrorResponse _errors;

        public PrirenorAuthorizationFilter(IAuthenticationService authenticationService, IRuleFactory ruleFactory, IResponseError responseError, IOAuth2ErrorResponse errors)
        {
            _authenticationService = authenticationService;
            _ruleFactory = ruleFactory;
            _responseError = responseError;
            _errors = errors;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            try
            {
                // The key identifies the action's signature, not the request, so every call to the
                // same action shares one cached rule object.
                var cacheKey = GetCacheKey(actionContext);
                var rule = CCacheManager.GlobalCache.GetData("RestActionContext", cacheKey) as IAttributeRestActionRule;
                // On a cache miss the rule object is built from this request's contexts and
                // stored, and later requests with the same key reuse it.
                if (rule == null)
                {
                    rule = new AttributeRestActionRule(actionContext, HttpContext.Current);
                    CCacheManager.GlobalCache.Add("RestActionContext", cacheKey, rule);
                }

                // Order matters: the anonymous rules come first, so an anonymous action passes
                // without any credential check, and the HTTP basic rules are tried last.
                var chainAttributeRule = new List<IAuthorizationRule>();
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowAnonymousMethodAttribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowAnonymousClassAttribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowUserAuthenticatedAndOAuth2Attribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowUserAuthenticatedAttribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowOAuth2Attribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowHttpBasicMethodAttribute));
                chainAttributeRule.Add(_ruleFactory.GetRule(Rule.AllowHttpBasicClassAttribute));
                foreach (IAuthorizationRule singleRule in chainAttributeRule)
                {
                    if (singleRule.Eval(rule))
                    {
                        // Returning without setting Response lets Web API go on to the action.
                        return;
                    }

                }

                // Assigning Response short-circuits the pipeline, so the action is not invoked and
                // this message is sent instead.
                actionContext.Response = _responseError.GetResponseError(actionContext, HttpContext.Current, rule);
            }
            catch (OAuth2InvalidScopeException)
            {
                //Response for OAuth2 errors 
                var error = _errors.InvalidScope;
                // The status and the JSON body both come from the InvalidScope error description,
                // and the body is sent as UTF-8 application/json.
                var responseMsg = actionContext.Request.CreateResponse(error.HttpStatusCode);
                responseMsg.StatusCode = error.HttpStatusCode;

                responseMsg.Content = new StringContent(_errors.InvalidScope.ToJson().ToString(), Encoding.UTF8, "application/json");
                actionContext.Response = responseMsg;
            }
            catch (Exception exception)
            {
                // Any other failure, including one from the cache or from a rule, is reported as
                // 401 with the exception message as the body text.
                var responseMsg = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                responseMsg.StatusCode = HttpStatusCode.Unauthorized;
                responseMsg.Content = new StringContent(exception.Message, Encoding.UTF8);
                actionContext.Response = responseMsg;
            }
        }

        private string GetCacheKey(HttpActionContext actionContext)
        {
            var sb = new StringBuilder();
            var controllerName = actionContext.ActionDescriptor.ControllerDescriptor.ControllerType.FullName;
            var actionName = actionContext.ActionDescriptor.ActionName;
            sb.Append(controllerName);
            sb.Append(".");
            sb.Append(actionName);
            // Parameter type names are appended so overloads that share an action name get
            // separate keys. For example, controller type Ns.FooController with action Get and one
            // int parameter gives Ns.FooController.Get-System.Int32.
            var paramsBindings = actionContext.ActionDescriptor.ActionBinding.ParameterBindings;
            foreach (HttpParameterBinding param in paramsBindings)
            {
                sb.Append("-");
                sb.Append(param.Descriptor.ParameterType.FullName);
            }
            return sb.ToString();
        }
    }
}
