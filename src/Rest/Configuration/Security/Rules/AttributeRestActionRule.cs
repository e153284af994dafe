namespace PrivaTo.Rest.Configuration.Security.Rules
{
    using PrireNor.Defs.Authentication.OAuth2.Model;
    using PrireNor.OAuth2.CustomAttributes;
    using PrireNor.OAuth2.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Http.Controllers;
    using PrireNor.Authentication;
    using PrireNor.Authentication.CustomAttributes;

    /// <summary>
    /// This class evaluates the http request using REST services
    /// </summary>
    public class AttributeRestActionRule : IAttributeRestActionRule
    {
        /// <summary>
        /// Holds one request's action context. Every attribute flag below is read from it once, in
        /// the constructor, and never refreshed.
        /// </summary>
        private readonly HttpActionContext _actionContext;
        private readonly HttpContext _httpContext;
        private bool _hasAllowAnonymousMethodAttribute;
        private bool _hasAllowAnonymousClassAttribute;
        private bool _hasAllowUserAuthenticatedClassAttribute;
        private bool _hasAllowUserAuthenticatedMethodAttribute;
        private bool _hasAllowOAuth2ClassAttribute;
        private bool _hasAllowOAuth2MethodAttribute;
        private bool _hasAllowHttpBasicMethodAttribute;
        private bool _hasAllowHttpBasicClassAttribute;
        private bool _hasOAuth2ScopeClassAttribute;
        private bool _hasOAuth2ScopeMethodAttribute;
        private bool _methodWhitoutAttribute;
        private bool _classWhitoutAttribute;
        private List<OAuth2Scope> _classOAuth2Scopes;
        private List<OAuth2Scope> _methodOAuth2Scopes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeRestActionRule" /> class.
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        /// <param name="httpContext">The HTTP context.</param>
        public AttributeRestActionRule(HttpActionContext actionContext, HttpContext httpContext)
        {
            _actionContext = actionContext;
            _httpContext = httpContext;

            // Init must run last, after both contexts are stored, because every attribute check
            // reads _actionContext.
            Init();
        }

        /// <summary>
        /// Gets a value indicating whether [has allow anonymous class attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow anonymous class attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowAnonymousClassAttribute
        {
            get { return _hasAllowAnonymousClassAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow anonymous method attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow anonymous method attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowAnonymousMethodAttribute
        {
            get { return _hasAllowAnonymousMethodAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has user authenticated class attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has user authenticated class attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasUserAuthenticatedClassAttribute
        {
            get { return _hasAllowUserAuthenticatedClassAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow user authenticated method attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow user authenticated method attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowUserAuthenticatedMethodAttribute
        {
            get { return _hasAllowUserAuthenticatedMethodAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow o auth2 class attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow o auth2 class attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowOAuth2ClassAttribute
        {
            get { return _hasAllowOAuth2ClassAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow o auth2 method attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow o auth2 method attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowOAuth2MethodAttribute
        {
            get { return _hasAllowOAuth2MethodAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has o auth2 scope class attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has o auth2 scope class attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasOAuth2ScopeClassAttribute
        {
            get { return _hasOAuth2ScopeClassAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has o auth2 scope method attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has o auth2 scope method attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasOAuth2ScopeMethodAttribute
        {
            get { return _hasOAuth2ScopeMethodAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow HTTP basic method attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow HTTP basic method attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowHttpBasicMethodAttribute
        {
            get { return _hasAllowHttpBasicMethodAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [has allow HTTP basic class attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has allow HTTP basic class attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool HasAllowHttpBasicClassAttribute
        {
            get { return _hasAllowHttpBasicClassAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [method whitout attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [method whitout attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool MethodWhitoutAttribute
        {
            get { return _methodWhitoutAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether [class whitout attribute].
        /// </summary>
        /// <value>
        /// <c>true</c> if [class whitout attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool ClassWhitoutAttribute
        {
            get { return _classWhitoutAttribute; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
        /// </value>
        public bool IsAuthenticated
        {
            // This is evaluated on every read and is not cached, so it reflects the principal at
            // the time of the call.
            get { return EvalIsAuthenticated(); }
        }

        /// <summary>
        /// Gets the validation method used in the authentication.
        /// </summary>
        /// <value>
        /// The validation method used.
        /// </value>
        public string ValidationMethodUsed
        {
            // This reads the ambient HttpContext.Current rather than the _httpContext passed in.
            // It returns null when no validation method was stored for this request.
            get { return (string)HttpContext.Current.Items[PrireNor.Authentication.SessionValidationMethod.ValidationMethod.Name]; }
        }

        /// <summary>
        /// Gets the HTTP response.
        /// </summary>
        /// <value>
        /// The HTTP response.
        /// </value>
        public HttpResponse HttpResponse
        {
            // This is also taken from HttpContext.Current, not from the stored _httpContext.
            get { return HttpContext.Current.Response; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is o auth2 request.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is o auth2 request; otherwise, <c>false</c>.
        /// </value>
        public bool IsOAuth2Request
        {
            // This re-parses the Authorization header on every read.
            get { return EvalIsOAuth2Request(); }
        }

        /// <summary>
        /// Gets the get class o auth2 scopes.
        /// </summary>
        /// <value>
        /// The get class o auth2 scopes.
        /// </value>
        public List<OAuth2Scope> GetClassOAuth2Scopes
        {
            get { return _classOAuth2Scopes; }
        }

        /// <summary>
        /// Gets the get method o auth2 scopes.
        /// </summary>
        /// <value>
        /// The get method o auth2 scopes.
        /// </value>
        public List<OAuth2Scope> GetMethodOAuth2Scopes
        {
            get { return _methodOAuth2Scopes; }
        }

        /// <summary>
        /// Gets the current o auth2 access token.
        /// </summary>
        /// <value>
        /// The current o auth2 access token.
        /// </value>
        public string CurrentOAuth2AccessToken
        {
            get { return EvalGetCurrentOAuth2AccessToken(); }
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        private void Init()
        {
            _hasAllowAnonymousClassAttribute = EvalHasClassAnonymousAttribute();
            _hasAllowAnonymousMethodAttribute = EvalHasMethodAnonymousAttribute();
            _hasAllowUserAuthenticatedClassAttribute = EvalHasClassImplicitAttribute();
            _hasAllowUserAuthenticatedMethodAttribute = EvalHasMethodImplicitAttribute();
            _hasAllowOAuth2ClassAttribute = EvalHasClassOAuth2Attribute();
            _hasAllowOAuth2MethodAttribute = EvalHasMethodOAuth2Attribute();
            _hasOAuth2ScopeClassAttribute = EvalHasClassOAuth2ScopeAttribute();
            _hasOAuth2ScopeMethodAttribute = EvalHasMethodOAuth2ScopeAttribute();
            _hasAllowHttpBasicMethodAttribute = EvalHasMethodHttpBasicAttribute();
            _hasAllowHttpBasicClassAttribute = EvalHasClassHttpBasicAttribute();
            // A method counts as "without attribute" when it has neither AllowUserAuthenticated
            // nor AllowOAuth2. AllowAnonymous, Authorize and OAuth2Scope markers do not affect
            // this flag, so an AllowAnonymous-only method still counts as without attribute.
            _methodWhitoutAttribute = !_hasAllowUserAuthenticatedMethodAttribute && !_hasAllowOAuth2MethodAttribute;
            // The same rule applied at controller level. Only AllowUserAuthenticated and
            // AllowOAuth2 clear the flag.
            _classWhitoutAttribute = !_hasAllowUserAuthenticatedClassAttribute && !_hasAllowOAuth2ClassAttribute;
            // The scope lists are built even when no scope attribute exists. In that case they are
            // empty, not null.
            _classOAuth2Scopes = GetClassAuth2ScopesList();
            _methodOAuth2Scopes = GetMethodAuth2ScopesList();
        }

        /// <summary>
        /// Eval if Is Authenticated.
        /// </summary>
        /// <returns>True if is Authenticated.</returns>
        private bool EvalIsAuthenticated()
        {
            // HttpContext.Current.User is dereferenced without a null check, so it must be set
            // before this runs. Only the identity is tested for null.
            IIdentity identity = HttpContext.Current.User.Identity;

            // An identity with an empty name counts as not authenticated, even if one is present.
            if (identity != null && !string.IsNullOrEmpty(identity.Name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Eval if Has Method Anonymous Attribute.
        /// </summary>
        /// <returns>True if Has Method Anonymous Attribute.</returns>
        private bool EvalHasMethodAnonymousAttribute()
        {
            return _actionContext.ActionDescriptor.GetCustomAttributes<System.Web.Http.AllowAnonymousAttribute>().Any();
        }

        /// <summary>
        /// Eval if Has Method Implicit Attribute.
        /// </summary>
        /// <returns>True if Has Method Implicit Attribute.</returns>
        private bool EvalHasMethodImplicitAttribute()
        {
            return _actionContext.ActionDescriptor.GetCustomAttributes<AllowUserAuthenticatedAttribute>().Any();
        }

        /// <summary>
        /// Eval if Has Method OAuth2 Attribute.
        /// </summary>
        /// <returns>True if Has Method OAuth2 Attribute.</returns>
        private bool EvalHasMethodOAuth2Attribute()
        {
            return _actionContext.ActionDescriptor.GetCustomAttributes<AllowOAuth2Attribute>().Any();
        }

        /// <summary>
        /// Eval if Has Class Http Basic Attribute.
        /// </summary>
        /// <returns>True if Has Class Http Basic Attribute.</returns>
        private bool EvalHasClassHttpBasicAttribute()
        {
            // Any Web API Authorize marker on the controller counts here, including subclasses of
            // AuthorizeAttribute.
            return _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<System.Web.Http.AuthorizeAttribute>()
                      .Any();
        }

        /// <summary>
        /// Eval if Has Method Http Basic Attribute.
        /// </summary>
        /// <returns>True if Has Method Http Basic Attribute.</returns>
        private bool EvalHasMethodHttpBasicAttribute()
        {
            return _actionContext.ActionDescriptor.GetCustomAttributes<System.Web.Http.AuthorizeAttribute>().Any();
        }

        /// <summary>
        /// Eval If Has Class Anonymous Attribute.
        /// </summary>
        /// <returns>True if Has Class Anonymous Attribute.</returns>
        private bool EvalHasClassAnonymousAttribute()
        {
            return _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<System.Web.Http.AllowAnonymousAttribute>().Any();
        }

        /// <summary>
        /// Eval If Has Class Implicit Attribute.
        /// </summary>
        /// <returns>True if Has Class Implicit Attribute.</returns>
        private bool EvalHasClassImplicitAttribute()
        {
            return _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<AllowUserAuthenticatedAttribute>().Any();
        }

        /// <summary>
        /// Eval If Has Class OAuth2 Attribute.
        /// </summary>
        /// <returns>True if Has Class OAuth2 Attribute.</returns>
        private bool EvalHasClassOAuth2Attribute()
        {
            return _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<AllowOAuth2Attribute>().Any();
        }

        /// <summary>
        /// Eval Get Current OAuth2 AccessToken.
        /// </summary>
        /// <returns>The Access Token.</returns>
        private string EvalGetCurrentOAuth2AccessToken()
        {
            // The method returns an empty string, never null, when there is no header, the scheme
            // is not Bearer, or the token part is missing.
            string accessToken = string.Empty;

            string authorizationFromRequest = HttpContext.Current.Request.Headers["Authorization"];

            if (authorizationFromRequest != null)
            {
                // Parse throws a FormatException on a malformed header instead of returning empty.
                // For example, an unparsable Authorization value aborts the evaluation.
                AuthenticationHeaderValue authHeaderValue = AuthenticationHeaderValue.Parse(authorizationFromRequest);

                // The scheme match ignores case, so "bearer abc" yields "abc". A header like
                // "Bearer" with no parameter yields empty.
                if (authHeaderValue.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) && authHeaderValue.Parameter != null)
                {
                    accessToken = authHeaderValue.Parameter;
                }
            }

            return accessToken;
        }

        /// <summary>
        /// Eval If Is OAuth2 Request.
        /// </summary>
        /// <returns>True if is OAuth2 Request.</returns>
        private bool EvalIsOAuth2Request()
        {
            bool result = false;

            // A request counts as OAuth2 only by the presence of a non-empty bearer token. The
            // token is not validated here.
            if (!string.IsNullOrEmpty(EvalGetCurrentOAuth2AccessToken()))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Eval If Has Class OAuth2 Scope Attribute.
        /// </summary>
        /// <returns>True if Has Class OAuth2 Scope Attribute.</returns>
        private bool EvalHasClassOAuth2ScopeAttribute()
        {
            return _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<OAuth2ScopeAttribute>().Any();
        }

        /// <summary>
        /// Eval If Has Method OAuth2 Scope Attribute.
        /// </summary>
        /// <returns>True if Has Method OAuth2 Scope Attribute.</returns>
        private bool EvalHasMethodOAuth2ScopeAttribute()
        {
            return _actionContext.ActionDescriptor.GetCustomAttributes<OAuth2ScopeAttribute>().Any();
        }

        /// <summary>
        /// Gets the class auth2 scopes list.
        /// </summary>
        /// <returns>list of scopes class </returns>
        private List<OAuth2Scope> GetClassAuth2ScopesList()
        {
            List<OAuth2Scope> oauth2Scopes = new List<OAuth2Scope>();

            foreach (OAuth2ScopeAttribute authAttribute in _actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<OAuth2ScopeAttribute>())
            {
                oauth2Scopes.Add(authAttribute.Scope);
            }

            // Distinct removes repeated scopes by OAuth2Scope's equality, and the order of first
            // appearance is kept. For example, markers A, B, A give [A, B].
            return oauth2Scopes.Distinct().ToList();
        }

        /// <summary>
        /// Gets the method auth2 scopes list.
        /// </summary>
        /// <returns>list of scopes method</returns>
        private List<OAuth2Scope> GetMethodAuth2ScopesList()
        {
            List<OAuth2Scope> oauth2Scopes = new List<OAuth2Scope>();

            foreach (OAuth2ScopeAttribute authAttribute in _actionContext.ActionDescriptor.GetCustomAttributes<OAuth2ScopeAttribute>())
            {
                oauth2Scopes.Add(authAttribute.Scope);
            }

            // The same de-duplication as the controller list, applied to the action's markers.
            return oauth2Scopes.Distinct().ToList();
        }
    }
}
