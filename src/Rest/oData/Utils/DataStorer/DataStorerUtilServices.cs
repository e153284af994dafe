/*
 * Writes incoming values into a scope at an XPath and marks entities as disabled, creating a new
 * storer for each call. When saving a value fails with a FormatException exactly two levels deep
 * in the exception chain, the failure becomes an HTTP 400 error. Every other failure propagates
 * unchanged.
 */
namespace PrivaTo.Rest.oData.Utils.DataStorer
{
    using System;

    using Prirenor.Injection.Attributes;

    using PrireNor.PAL;
    using PrireNor.Render.JQuery.Model.ActionProcessors;
    using PrireNor.Render.JQuery.Model.Data;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class DataStorerUtilServices : IDataStorerUtilServices
    {
        public void SaveDataXPathValue(IXPathable scope, ValueTO value)
        {
            try
            {
                new XPathValueDataStorer().SaveData(scope, value);
            }
            catch (Exception e)
            {
                // Only a FormatException wrapped exactly twice is translated; one nested at any
                // other depth is rethrown as it is.
                if (e.InnerException?.InnerException != null &&
                    e.InnerException.InnerException is FormatException)
                {
                    // The reported type name is that of the value the scope currently holds at the
                    // XPath, e.g. Int32, so the client sees which format was expected.
                    var dataType = scope.getXPath(value.Xpath).GetType().Name;
                    throw new System.Web.HttpException(400, string.Format("Value '{0}' format does not comply xpath '{1}' data type: {2}", value.Value, value.Xpath, dataType));
                }

                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        public void SaveDataEntityDisabled(IXPathable scope, DisabledEntityTO value)
        {
            new EntityDisabledDataStorer().SaveData(scope, value);
        }
    }
}
