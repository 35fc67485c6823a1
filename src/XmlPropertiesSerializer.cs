/*
 * Stores the public properties of one wrapped object as child elements of an element named
 * nodeName, each carrying Type and Value attributes, and restores them from a parent node.
 * WriteXml records each property's text form. ReadXml finds the named element, matches its
 * children to writable properties by name and converts each Value back. Reading from an XmlReader
 * throws, so only the XmlNode path reads.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OblaLia.XMLLibrary
{
    public class XmlPropertiesSerializer : IExtendedXmlSerializable
    {
        
        const string TypeAttribute = "Type";
        const string ValueAttribute = "Value";

        private object obj;
        private string nodeName;
        
        public XmlPropertiesSerializer(object obj, string nodeName)
        {
            this.obj = obj;
            this.nodeName = nodeName;
        }
        
        /// <summary>
        /// Expects the parent that contains the nodeName element, such as the root a saver passes
        /// in, not that element itself.
        /// </summary>
        public void ReadXml(XmlNode xmlNode)
        {
            if (xmlNode != null)
            {
                XmlNode parentNode = xmlNode[nodeName];
                if (parentNode != null)
                {
                    foreach (XmlNode node in parentNode)
                    {
                        PropertyInfo property = obj.GetType().GetProperties().FirstOrDefault(x => x.Name == node.Name);
                        if (property != null)
                            if (property.CanWrite)
                            {
                                XmlAttribute valueAtt = node.Attributes[ValueAttribute];
                                if (valueAtt != null)
                                {
                                    try
                                    {
                                        // The literal text null sets the property to null. Enums
                                        // are parsed by name, and other types go through
                                        // Convert.ChangeType with the current culture, matching
                                        // the current-culture ToString used when writing. A
                                        // property that fails to convert or set is skipped and the
                                        // rest continue.
                                        if (valueAtt.Value != "null")
                                        {
                                            if (!property.PropertyType.IsEnum)
                                                property.SetValue(obj, Convert.ChangeType(valueAtt.Value, property.PropertyType), null);
                                            else
                                                property.SetValue(obj, Enum.Parse(property.PropertyType, valueAtt.Value), null);
                                        }
                                        else
                                            property.SetValue(obj, null, null);

                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------
        // Implementing asked interface
        //-------------------------------------------------------------------------------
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
            writer.WriteStartElement(nodeName);

            foreach (var property in obj.GetType().GetProperties())
            {
                // XmlIgnore properties, write-only properties and indexers are left out; read-only
                // properties are still written even though ReadXml can't set them.
                object ignoreAttribute = property.GetCustomAttributes(true).FirstOrDefault(x => x is XmlIgnoreAttribute);
                if (property.CanRead)
                        if (ignoreAttribute == null)
                        {
                            if (property.GetIndexParameters().Length == 0)
                            {
                                writer.WriteStartElement(property.Name);
                                writer.WriteAttributeString(TypeAttribute, property.PropertyType.ToString());
                                // An int property Width of 10 becomes element Width with Type
                                // System.Int32 and Value 10, and a null value is written as the
                                // text null; ReadXml ignores the Type attribute.
                                writer.WriteAttributeString(ValueAttribute, property.GetValue(obj, null) != null ? property.GetValue(obj, null).ToString() : "null");
                                writer.WriteEndElement();
                            }
                        }
            }
            writer.WriteEndElement();
        }
    }
}
