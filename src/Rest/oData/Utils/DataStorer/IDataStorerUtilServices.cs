/*
 * Saves form data within an XPath scope: one method saves a value, the other a disabled entity
 * marker.
 */
using PrireNor.Render.JQuery.Model.Data;
using PrireNor.PAL;

namespace PrivaTo.Rest.oData.Utils.DataStorer
{
    public interface IDataStorerUtilServices
    {
        void SaveDataXPathValue(IXPathable scope, ValueTO value);

        void SaveDataEntityDisabled(IXPathable scope, DisabledEntityTO value);
    }
}
