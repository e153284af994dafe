/*
 * Builds an XML document from a hashtable.
 */
using System.Collections;
using System.Xml;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IXPathsToXml
    {
        XmlDocument GenerateXml(Hashtable table);
    }
}
