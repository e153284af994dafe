/*
 * Maps each forms modeler action type to the class that handles it; FormModelerFacade asks this
 * factory for an instance by the request's ActionType and then calls Execute on it.
 */
using Prirenor.Injection;
using Prirenor.Injection.Attributes;
using Prirenor.Injection.Factories;
using static Prirenor.Injection.Factories.Bind;
using PrivaTo.Rest.Controllers.FormModeler.Logic.Actions;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic
{
    /// <summary>
    /// Resolved per controller scope, like the facade that uses it.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.ControllerScope)]
    class FormsModelerActionsFactoryMapService : FactoryBase<FormsModelerAction, IFormsModelerAction>, IFormsModelerActionsFactory
    {
        public FormsModelerActionsFactoryMapService(IDependencyInjector injector) : base(injector)
        {
        }

        /// <summary>
        /// The map is rebuilt on every read, since this is an expression-bodied property; adding an
        /// action means adding an enum member and a pair here, each key once, because a duplicate
        /// key in a collection initializer throws when the dictionary is built.
        /// </summary>
        protected override Dictionary<FormsModelerAction, TypeBinding<IFormsModelerAction>>
            Types => new Dictionary<FormsModelerAction, TypeBinding<IFormsModelerAction>>
            {
                {FormsModelerAction.GetControlDefinitions, To<GetControlDefinitions>()},
                {FormsModelerAction.GetAvailableLanguages, To<GetAvailableLanguages>()},
                {FormsModelerAction.GetLayoutDefinitions, To<GetLayoutDefinitions>()},
                {FormsModelerAction.SaveForm, To<SaveForm>()},
                {FormsModelerAction.LoadForm, To<LoadForm>()},
                {FormsModelerAction.XpathNavigatorFirstLoad, To<XpathNavigatorFirstLoad>()},
                {FormsModelerAction.GetAdhocDataSchema, To<GetAdhocDataSchema>()},
                {FormsModelerAction.GetAdhocDataSources, To<GetAdhocDataSources>()},
                {FormsModelerAction.XpathNavigatorExpandLoad, To<XpathNavigatorExpandLoad>()},
                {FormsModelerAction.GetAdhocEntityAttribs, To<GetAdhocEntityAttribs>()},
                {FormsModelerAction.GetPredefinedValues, To<GetPredefinedValues>()}
            };
    }
}
