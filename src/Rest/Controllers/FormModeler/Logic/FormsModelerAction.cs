namespace PrivaTo.Rest.Controllers.FormModeler.Logic
{
    /// <summary>
    /// Forms Modeler action types
    /// </summary>
    public enum FormsModelerAction
    {
        /// <summary>
        /// GetControlDefinitions action
        /// </summary>
        GetControlDefinitions,

        /// <summary>
        /// GetAvailableLanguages action
        /// </summary>
        GetAvailableLanguages,

        /// <summary>
        /// GetLayoutDefinitions action
        /// </summary>
        GetLayoutDefinitions,

        /// <summary>
        /// SaveForm action
        /// </summary>
        SaveForm,

        /// <summary>
        /// LoadForm action
        /// </summary>
        LoadForm,

        /// <summary>
        /// XpathNavigatorFirstLoad action
        /// </summary>
        XpathNavigatorFirstLoad,

        /// <summary>
        /// GetAdhocDataSchema action
        /// </summary>
        GetAdhocDataSchema,

        /// <summary>
        /// GetAdhocDataSources action
        /// </summary>
        GetAdhocDataSources,

        /// <summary>
        /// XpathNavigatorExpandLoad action
        /// </summary>
        XpathNavigatorExpandLoad,

        /// <summary>
        /// GetAdhocEntityAttribs action
        /// </summary>
        GetAdhocEntityAttribs,

        /// <summary>
        /// GetPredefinedValues action
        /// </summary>
        GetPredefinedValues
    }
}
