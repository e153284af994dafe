/*
 * Returns the layouts from the rendering facade as the "layouts" parameter of a successful
 * response.
 */
using Prirenor.MD.BusinessEntities.Rendering;
using Prirenor.MD.Services.Rendering;
using PrivaTo.Rest.Controllers.FormModeler.Model;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    internal class GetLayoutDefinitions : IFormsModelerAction
    {
        private readonly IRenderingFacade _layoutDefinitionServices;

        /// <summary>
        /// Constructor
        /// </summary>
        public GetLayoutDefinitions(IRenderingFacade layoutDefinitionServices)
        {
            _layoutDefinitionServices = layoutDefinitionServices;
        }

        public BasResponse Execute(BasRequest request)
        {
            BasResponse response = new BasResponse();
            response.Result = new Result();
            response.ActionType = request.ActionType;
            response.Result.Success = true;
            response.Result.Parameters.Add(new BasParameterItem
            {
                Key = "layouts",
                Value = _layoutDefinitionServices.GetLayouts()
            });
            return response;
        }

    }
}
