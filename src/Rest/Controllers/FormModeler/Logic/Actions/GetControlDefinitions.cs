/*
 * Returns the control definitions the form modeler can place, as one JSON string under the
 * "definitions" parameter. The rendering facade supplies every render definition. Only those whose
 * JSON "type" appears in ControlsTypeLiveProcess are kept. The serialized result is built on the
 * first Execute and reused for later calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.MD.Services.Rendering;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    internal class GetControlDefinitions : IFormsModelerAction
    {
        private readonly IRenderingFacade _renderServices;
        private readonly Lazy<string> _lazyAdhocControlsDefinitions;
        /// <summary>
        /// Allowed values of a definition's "type" property. A definition with no "type" yields
        /// null, which is not in the list, so it is filtered out.
        /// </summary>
        private static readonly List<string> ControlsTypeLiveProcess = new List<string>() { "adhoc", "adhoccolumn", "layout", "adhoccontainer", "container" };

        /// <summary>
        /// Constructor
        /// </summary>
        public GetControlDefinitions(IRenderingFacade renderServices)
        {
            _renderServices = renderServices;
            // Lazy defers the facade call until the first Execute and, in its default thread-safe
            // mode, runs the serialization once per instance.
            _lazyAdhocControlsDefinitions = new Lazy<string>(GetAdhocControlsDefinitions);
        }

        public BasResponse Execute(BasRequest request)
        {
            BasResponse response = new BasResponse();
            response.Result = new Result();
            response.ActionType = request.ActionType;
            response.Result.Success = true;
            response.Result.Parameters.Add(new BasParameterItem
            {
                Key = "definitions",
                Value = _lazyAdhocControlsDefinitions.Value
            });
            return response;
        }
        
        private string GetAdhocControlsDefinitions()
        {
            return JsonConvert.SerializeObject(new
            {
                definitions = _renderServices.GetAllRenderDefinition().Select(d=> JObject.Parse(d.Definition)).Where(d => ControlsTypeLiveProcess.Contains(d["type"]?.Value<string>()))
            });
        }
    }
}
