/*
 * Adds reading from an already loaded XmlNode to IXmlSerializable objects.
 */
using System.Xml;
using System.Xml.Serialization;

namespace OblaLia.XMLLibrary
{
    public interface IExtendedXmlSerializable : IXmlSerializable
    {
        void ReadXml(XmlNode xmlNode);
    }
}
