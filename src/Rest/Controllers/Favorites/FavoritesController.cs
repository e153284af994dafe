namespace PrivaTo.Rest.Controllers.Favorites
{
    using System;
    using System.Net.Http.Formatting;
    using System.Web;
    using System.Web.Http;
    using PrireNor.WarmUp.Contract.Formatters;
    using PrivaTo.Rest.Controllers.ControllerUtil;
    using PrivaTo.Rest.Controllers.ControllerUtil.Content;
    using PrireNor.Authentication.CustomAttributes;
    using PrireNor.Commons;
    using PrireNor.UI;
    using PrireNor.UI.AJAX;
    using PrireNor.OAuth2.CustomAttributes;
    using PrireNor.Web.Modules;
    using PrireNor.Web.Services.Rest.FavoritesHandler.Facade;
    using PrireNor.Web.Services.Rest.FavoritesHandler.Util;
    using PrireNor.Authentication.Service;
    using Prirenor.Metadata.Interfaces;
    
    /// <summary>
    ///     Handles Favorites requests.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Favorites")]
    public class FavoritesController : ApiController
    {
        private readonly IFavoritesHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FavoritesController" /> class.
        /// </summary>
        public FavoritesController(IFavoritesHandlerFacade businessFacade, IAuthenticationService authenticationService)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// Saves the favorite.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns>A JSON result with the GUID of the saved favorite.</returns>
        [HttpPost, Route("")]
        public JsonContent SaveFavorite([FromBody]FormDataCollection formData)
        {
            // idObject is optional and defaults to an empty string rather than null.
            string xpathObject = formData.GetFormValue<string>("idObject", false, string.Empty);
            // A missing favoriteType passes through as null; it is not rejected here.
            FavoritesTypes? favoriteType = formData.GetFormValue<FavoritesTypes?>("favoriteType");

            // Save the new favorite
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Only the caller's UserId is handed on, so the favorite is stored against the current
            // user.
            var idFavorites = _businessFacade.SaveFavorite(credential.UserId, xpathObject, favoriteType);

            // Return the Guid of the favorite
            return new JsonContent(Serializer.SerializeValue("idFavorites", idFavorites));
        }

        /// <summary>
        /// Delete the favorite.
        /// </summary>
        /// <param name="guidFavorite">The unique identifier of the favorite.</param>
        /// <returns>
        /// True if the favorite was deleted or False otherwise.
        /// </returns>
        [HttpDelete, Route("{guidFavorite:guid}")]
        public JsonContent DeleteFavorite(Guid guidFavorite)
        {
            // Delete the favorite
            var result = _businessFacade.DeleteFavorite(guidFavorite);
            // The boolean from the facade is returned under the key "deleted".
            return new JsonContent(Serializer.SerializeValue("deleted", result));
        }
    }
}
