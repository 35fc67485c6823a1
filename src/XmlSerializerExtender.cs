/*
 * Wraps a value of type T so that XmlSerializer can store it inside an element named nodeName and
 * restore it from a parent node; Obj holds the value that is written and receives the value that
 * is read.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace OblaLia.XMLLibrary
{
    public class XmlSerializerExtender<T> : IExtendedXmlSerializable
    {
        #region Private members
        private string nodeName;
        private T obj;
        public T Obj
        {
            get
            {
                return obj;
            }
            set
            {
                obj = value;
            }
        }

        #endregion
        
        #region Constructors

        public XmlSerializerExtender(string nodeName)
        {
            this.nodeName = nodeName;
        }
        #endregion

        #region IExtendedXmlSerializable implementation

        public void ReadXml(XmlNode xmlNode)
        {
            // Looks for the named element among the children of the given node; if it is missing
            // or deserialization fails, Obj keeps its previous value.
            XmlNode parentNode = xmlNode[nodeName];
            if (parentNode != null)
            {
                XmlSerializer dataSectionXmlSerializer = new XmlSerializer(typeof(T));
                // The element's inner XML is the root element that XmlSerializer wrote for T, so
                // it deserializes as a standalone fragment.
                using (StringReader stringReader = new StringReader(parentNode.InnerXml))
                {
                    try
                    {
                        Obj = (T)dataSectionXmlSerializer.Deserialize(stringReader);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region IXmlSerializable implementation
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {

            // Obj must be set first; the serializer writes T's own root element nested inside
            // nodeName.
            writer.WriteStartElement(nodeName);
            XmlSerializer dataSectionXmlSerializer = new XmlSerializer(typeof(T));
            dataSectionXmlSerializer.Serialize(writer, Obj);
            writer.WriteEndElement();
        }
        #endregion
    }
}
