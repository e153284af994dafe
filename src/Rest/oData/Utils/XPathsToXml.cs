/*
 * Turns a flat table of dotted paths and values into an XML document under an Entities root. Each
 * path is walked segment by segment, reusing an existing child element of that name or creating
 * it, so paths sharing a prefix share elements. The leaf gets CollectionItem elements for a list
 * of tables, File elements for a list of upload records, or text or a key attribute for anything
 * else. Nested tables go through the same path walk relative to their CollectionItem.
 */
using Prirenor.Injection.Attributes;
using PrivaTo.Rest.oData.ValueObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Transient)]
    internal class XPathsToXml : IXPathsToXml
    {
        /// <summary>
        /// Generates the xml.
        /// </summary>
        /// <param name="table">The values keyed by their xpath.</param>
        public XmlDocument GenerateXml(Hashtable table)
        {
            XmlDocument xml = new XmlDocument();

            XmlNode nodeBaseRoot = xml.CreateElement("Entities");
            xml.AppendChild(nodeBaseRoot);

            // Hashtable enumeration order is unspecified, so sibling order in the output follows
            // it rather than insertion order.
            foreach (string xpath in table.Keys)
            {
                GenerateXmlNodeForXPath(xml, nodeBaseRoot, xpath, table[xpath]);
            }

            return xml;
        }

        private void GenerateXmlNodeForXPath(XmlDocument xml, XmlNode actualNode, string xpath, object value)
        {
            var nodes = xpath.Split('.');
            foreach (var nodeName in nodes)
            {
                // Each segment is evaluated as an XPath relative to the current node and returns
                // the first matching child, so "Order.Id" and "Order.Date" both end under a single
                // Order element.
                XmlNode child = actualNode.SelectSingleNode(nodeName);

                if (child == null)
                {
                    XmlElement element = xml.CreateElement(nodeName);
                    actualNode.AppendChild(element);
                    actualNode = element;
                }
                else
                {
                    actualNode = child;
                }
            }

            var hashlist = value as List<Hashtable>;

            // A null value leaves the path's elements in place but empty.
            if (hashlist == null && value != null)
            {
                var fileList = value as List<FileUploadRecordInfo>;

                if (fileList != null)
                {
                    fileList.ForEach(f => AddFileNode(xml, actualNode, f));

                    return;
                }

                CreatePrimitiveTypeNode(xml, actualNode, value);

                return;
            }

            if (hashlist != null)
            {
                BuildCollectionNode(xml, actualNode, hashlist);
            }
        }

        private void AddFileNode(XmlDocument xml, XmlNode actualNode, FileUploadRecordInfo f)
        {
            var fileNode = xml.CreateElement("File");
            var attri = xml.CreateAttribute("fileName");
            attri.Value = f.FileName;
            fileNode.InnerText = f.FileData;
            fileNode.Attributes.Append(attri);
            actualNode.AppendChild(fileNode);
        }

        private void BuildCollectionNode(XmlDocument xml, XmlNode actualNode, List<Hashtable> collectionElements)
        {
            foreach (Hashtable element in collectionElements)
            {
                // A new CollectionItem is created for every table and never reused, so items with
                // identical keys stay separate.
                XmlNode nodeItem = xml.CreateElement("CollectionItem");
                actualNode.AppendChild(nodeItem);

                foreach (string xPathItem in element.Keys)
                {
                    GenerateXmlNodeForXPath(xml, nodeItem, xPathItem, element[xPathItem]);
                }
            }
        }

        private void CreatePrimitiveTypeNode(XmlDocument xml, XmlNode actualNode, object value)
        {
            var valueString = value.ToString();

            // Values prefixed "-key::" become an attribute rather than text: the 6-character
            // prefix is stripped, so "-key::42" yields 42, and the node's first existing attribute
            // is overwritten if it has one; otherwise a key attribute is added.
            if (valueString.StartsWith("-key::"))
            {
                valueString = valueString.Substring(6);
                if (actualNode.Attributes.Count > 0)
                {
                    actualNode.Attributes[0].Value = valueString;
                    return;
                }

                XmlAttribute attribute = xml.CreateAttribute("key");
                attribute.Value = valueString;
                actualNode.Attributes.Append(attribute);
                return;
            }

            // Setting InnerText replaces any child elements already under this node.
            actualNode.InnerText = value.ToString();
        }
    }
}
