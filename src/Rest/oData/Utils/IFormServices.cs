/*
 * Form helpers: find a form by its parent, read or build form structure, walk form controls, and
 * check lists of required and forbidden XPaths.
 */
using PrireNor.Render.JQuery.Model.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IFormServices
    {
        Guid GetFormGuidByParent(Guid parentId);
        JArray GetFormData(Guid formGuid, bool displayCollections = true, Guid? guidEntity = null);
        /// <summary>
        /// The parameters array is the first argument of both callbacks. applyFinalAction also gets
        /// a control, a string and an optional guid and returns a bool, while joinGridAction gets a
        /// container and a control.
        /// </summary>
        void BrowseFormElements(List<BasicControl> form, string contextXPath, object[] parameters, Func<object[], BasicControl, string, Guid?,bool> applyFinalAction, Action<object[], ContainerControl, BasicControl> joinGridAction = null, Guid? entityGuid = null);
        string GetSearchTypeForQueryForms(RenderControl render);
        ContainerControl GetOrGenerateForm(Guid guidForm, Guid? guidEntity);
        bool GetEditableRenderXPath(BasicControl render, out string xpath);
        void ValidateRequiredAndForbiddenFields(List<string> forbiddenXpaths, List<string> requiredXPaths);
    }
}
