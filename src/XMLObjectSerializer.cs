/*
 * Writes an object graph to XML through reflection and rebuilds it from an XmlNode. Save records
 * the runtime type in a Type attribute, writes strings, primitives and enums as attributes of the
 * form type-name:value, and writes other objects as nested elements named after their properties,
 * with list items as CollectionElement children. Read reverses this: it resolves the Type
 * attribute through ResolveAssembly and ResolveType, creates the instance, then fills writable
 * properties from attributes and from recursively read child elements. Objects implementing
 * IExtendedXmlSerializable write and read their own content instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace OblaLia.XMLLibrary
{
    public class XMLObjectSerializer
    {
        /// <summary>
        /// Read needs this attribute on every element; an element without it reads as null.
        /// </summary>
        public const string TypeAttribute = "Type";
        /// <summary>
        /// Read adds only children with exactly this name to a collection.
        /// </summary>
        const string CollectionElement = "CollectionElement";

        public XMLObjectSerializer() { }

        /// <summary>
        /// Returns null when the node has no Type attribute or the type can't be resolved or
        /// constructed; creationArguments reach only the top-level constructor, because nested
        /// reads pass none.
        /// </summary>
        public object Read(XmlNode xmlNode, params object[] creationArguments)
        {
            if (xmlNode.Attributes[TypeAttribute] != null)
            {
                object obj;
                try
                {
                    // An unresolved type name gives a null Type, so CreateInstance throws, and the
                    // catch turns that into null.
                    obj = Activator.CreateInstance(Type.GetType(xmlNode.Attributes[TypeAttribute].Value, ResolveAssembly, ResolveType), creationArguments);
                }
                catch
                {
                    return null;
                }

                if (obj is IExtendedXmlSerializable)
                    (obj as IExtendedXmlSerializable).ReadXml(xmlNode);
                else
                {
                    foreach (XmlAttribute attribute in xmlNode.Attributes)
                    {
                        if (attribute.Name != TypeAttribute)
                        {
                            PropertyInfo property = obj.GetType().GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance);
                            if (property != null && property.CanWrite)
                            {
                                // Values look like type-name:value, and the part before the first
                                // colon is resolved like the object type, so System.Int32:42 gives
                                // Int32.
                                string[] subStrings = attribute.Value.Split(new char[] { ':' });
                                if (subStrings.Any())
                                {
                                    var type = Type.GetType(subStrings[0], ResolveAssembly, ResolveType);

                                    if (type != null)
                                    {
                                        // Keeps the text from the first colon on and then drops
                                        // that colon, so colons inside the value survive:
                                        // System.String:a:b yields a:b.
                                        string value = new string((attribute.Value.SkipWhile(x => x != ':')).ToArray());
                                        if (value.Any()) value = value.Substring(1);

                                        object result = null;
                                        // Save writes most primitives through double, so a direct
                                        // conversion can fail: true is stored as System.Boolean:1,
                                        // ChangeType rejects 1 for bool, and the double fallback
                                        // turns 1.0 into true.
                                        if (type.IsPrimitive)
                                        {
                                            try
                                            {
                                                result = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                                            }
                                            catch
                                            {
                                                double resultNumeric;
                                                if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out resultNumeric))
                                                {
                                                    result = Convert.ChangeType(resultNumeric, type);
                                                }
                                            }
                                        }

                                        if (type == typeof(string))
                                        {
                                            result = value;
                                        }

                                        if(type.IsEnum)
                                        {
                                            try
                                            {
                                                result = Enum.Parse(type, value);
                                            }
                                            catch
                                            { }
                                        }
                                        

                                        // A null result, from an unhandled type kind or a failed
                                        // parse, leaves the property at its constructed value;
                                        // setter exceptions are swallowed.
                                        if (result != null)
                                        {
                                            try
                                            {
                                                property.SetValue(obj, result, null);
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

                    // Child elements are matched to properties by element name and read
                    // recursively; a child without a Type attribute reads as null and is skipped.
                    foreach (XmlNode node in xmlNode.ChildNodes)
                    {
                        var property = obj.GetType().GetProperty(node.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                        if (property != null)
                        {
                            var valForProperty = Read(node);
                            // A list that was just created is filled here from its
                            // CollectionElement children; an item that fails to add is dropped and
                            // the rest continue.
                            if (valForProperty is System.Collections.IList)
                            {

                                foreach (XmlNode childNode in node.ChildNodes)
                                {
                                    if (childNode.Name == CollectionElement)
                                    {
                                        try
                                        {
                                            (valForProperty as System.Collections.IList).Add(Read(childNode));
                                        }
                                        catch
                                        {

                                        }
                                    }

                                }
                            }

                            if (valForProperty != null)
                            {

                                try
                                {
                                    property.SetValue(obj, valForProperty, null);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }

                }
                return obj;
            }
            return null;
        }
        /// <summary>
        /// savedElements holds objects already written further up this path; excludedProperties
        /// apply only at this level, since recursive calls pass none.
        /// </summary>
        public void Save(System.Xml.XmlWriter writer, object Obj, string elementName, List<object> savedElements = null, params string[] excludedProperties)
        {
            if (savedElements == null)
                savedElements = new List<object>();
            // Children written in this call; later siblings and their subtrees see them, and
            // because Contains uses Equals, an equal value reached twice from one parent is
            // written only the first time.
            List<object> savedHere = new List<object>();

            writer.WriteStartElement(elementName);
            // Runtime type name, a comma, then the assembly display name; ResolveType matches only
            // the text before the first comma.
            writer.WriteAttributeString(TypeAttribute, Obj.GetType().ToString() + ", " + Obj.GetType().Assembly.GetName());

            List<KeyValuePair<object, string>> propertyElements =
                new List<KeyValuePair<object, string>>();

            // Only readable and writable non-indexed properties count, so read-only ones such as a
            // list's Count never appear.
            foreach (PropertyInfo property in Obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty)
                .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0 && !excludedProperties.Contains(x.Name))
                )
            {
                object value = property.GetValue(Obj, null);

                // Null values produce no attribute or element, so Read leaves them at their
                // constructed value.
                if (value != null)
                {
                    if (property.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length == 0 &&
                        property.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length == 0)
                    {
                        if (
                                (value.GetType().IsClass && !(value is Delegate))
                                || value.GetType().IsValueType
                                || value is Enum
                           )
                        {
                            propertyElements.Add(new KeyValuePair<object, string>(value, property.Name));
                        }
                    }
                }
            }

            
            //Writing description
            foreach (KeyValuePair<object, string> element in
                                                        propertyElements.Where(y => y.Key is string || y.Key.GetType().IsPrimitive || y.Key is Enum))
            {
                // Numeric primitives go through double with invariant culture, so int 42 becomes
                // System.Int32:42 and true becomes System.Boolean:1. char is left out because its
                // conversion to double throws, and long and ulong use Convert.ToString, which
                // keeps all 64-bit digits where a double could round them.
                if (element.Key.GetType().IsPrimitive && element.Key is IConvertible && !(element.Key is char || element.Key is long || element.Key is ulong))
                    writer.WriteAttributeString(element.Value, element.Key.GetType().ToString() + ":" + ((double)Convert.ChangeType(element.Key, typeof(double))).ToString(System.Globalization.CultureInfo.InvariantCulture));
                else
                    writer.WriteAttributeString(element.Value, element.Key.GetType().ToString() + ":" + Convert.ToString(element.Key, System.Globalization.CultureInfo.InvariantCulture));
            }

            //Writing children
            foreach (KeyValuePair<object, string> childPair in 
                                                        propertyElements.Where(y => (y.Key.GetType().IsClass && !(y.Key is string))
                                                                                   || (y.Key.GetType().IsValueType && !y.Key.GetType().IsPrimitive && !(y.Key is Enum))  
                                                                              ))
            {
                // Self-serializing children get a wrapper element named after the property and a
                // Type attribute, then write their own content; they aren't added to
                // savedElements.
                if (childPair.Key is IExtendedXmlSerializable)
                {
                    writer.WriteStartElement(childPair.Value);
                    writer.WriteAttributeString(TypeAttribute, childPair.Key.GetType().ToString() + ", " + childPair.Key.GetType().Assembly.GetName());
                    (childPair.Key as IExtendedXmlSerializable).WriteXml(writer);
                    writer.WriteEndElement();
                }
                else
                {
                    // Each child joins the list passed down before its recursive call, so a
                    // reference cycle stops at an object already written on this path or by an
                    // earlier sibling, and no element is written for it.
                    if (!savedElements.Contains(childPair.Key))
                    {
                        savedHere.Add(childPair.Key);
                        List<object> newSaved = new List<object>();
                        newSaved.AddRange(savedElements);
                        newSaved.AddRange(savedHere);
                        Save(writer, childPair.Key, childPair.Value, newSaved);
                    }
                }
            }

            // List items follow all properties, each as a CollectionElement with its own Type
            // attribute, and receive the incoming savedElements without this call's siblings.
            if (Obj is System.Collections.IList)
            {
                foreach (object item in (Obj as System.Collections.IList))
                    Save(writer, item, CollectionElement, savedElements);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Searches only assemblies already loaded in the current AppDomain; the fallback on the
        /// simple name lets a different version or culture still resolve.
        /// </summary>
        private System.Reflection.Assembly ResolveAssembly(System.Reflection.AssemblyName assemblyName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Assembly assembly = assemblies.FirstOrDefault(x => x.GetName().Equals(assemblyName));
            if (assembly != null)
                return assembly;
            return assemblies.FirstOrDefault(x => x.GetName().Name == assemblyName.Name);
        }

        /// <summary>
        /// Drops everything from the first comma and matches the rest against type full names; when
        /// no assembly is given, each loaded assembly is asked in turn and the first match wins.
        /// </summary>
        private Type ResolveType(Assembly assembly, string typeName, bool caseSensitive)
        {
            string[] split = typeName.Split(new char[] { ',' });
            if (split.Length > 0)
            {
                if (assembly == null)
                    return AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(split[0])).FirstOrDefault(x => x != null);
                return assembly.GetTypes().FirstOrDefault(x => x.FullName == split[0]);
            }
            return null;
        }
    }
}
