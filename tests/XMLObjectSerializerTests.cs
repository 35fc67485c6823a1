/*
 * Tests XMLObjectSerializer by saving objects into an in-memory string, reparsing that text into
 * an XmlElement and reading the element back. Person covers primitives, char, long, an enum, a
 * nested object, a list, a type implementing IExtendedXmlSerializable, an excluded property and an
 * [XmlIgnore] property. Owned has no parameterless constructor, so reading it depends on the
 * creation arguments handed to Read. The second test also expects Read to return null when the
 * type attribute names an unknown type or is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Xunit;

namespace OblaLia.XMLLibrary.Tests
{
    public enum Mood
    {
        Calm,
        Angry
    }

    public class Address
    {
        public string Street { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// Note's XmlReader overload throws, so the round-trip test only passes if the serializer reads
    /// this type through ReadXml(XmlNode).
    /// </summary>
    public class Note : IExtendedXmlSerializable
    {
        public string Text { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void ReadXml(XmlNode xmlNode)
        {
            // Expects the Text child element written by WriteXml below; a node without it makes
            // the indexer return null and this line throw NullReferenceException.
            Text = xmlNode["Text"].InnerText;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Text", Text);
        }
    }

    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public double Height { get; set; }
        public bool Active { get; set; }
        public char Initial { get; set; }
        public long Id { get; set; }
        public Mood Mood { get; set; }
        public Address Home { get; set; }
        public List<Address> Places { get; set; }
        public Note Note { get; set; }
        public string Nickname { get; set; }

        /// <summary>
        /// The test asserts that this ignored property is neither written as an attribute nor
        /// restored.
        /// </summary>
        [XmlIgnore]
        public string Secret { get; set; }
    }

    /// <summary>
    /// Owner is read-only and set only by the constructor, so Read can recreate this type only by
    /// passing arguments to that constructor.
    /// </summary>
    public class Owned
    {
        private readonly string owner;

        public Owned(string owner)
        {
            this.owner = owner;
        }

        public string Owner { get { return owner; } }
    }

    public class XMLObjectSerializerTests
    {
        /// <summary>
        /// The using block disposes the writer before the text is parsed, so all buffered output is
        /// flushed first. excludedProperties are property names left out of the saved element.
        /// </summary>
        private static XmlElement Save(object obj, params string[] excludedProperties)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                new XMLObjectSerializer().Save(writer, obj, "Root", null, excludedProperties);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            return doc.DocumentElement;
        }

        [Fact]
        public void SaveAndReadRecreateTheObjectGraph()
        {
            Person person = new Person
            {
                Name = "Ann",
                Age = 41,
                Height = 1.75,
                Active = true,
                Initial = 'A',
                Id = 9007199254740993,
                Mood = Mood.Angry,
                Home = new Address { Street = "Main Street", Number = 7 },
                Places = new List<Address> { new Address { Street = "First", Number = 1 }, new Address { Street = "Second", Number = 2 } },
                Note = new Note { Text = "remember" },
                Nickname = "excluded",
                Secret = "ignored"
            };

            // Nickname is excluded by name and Secret by its attribute; neither may appear as an
            // attribute of the root element.
            XmlElement node = Save(person, "Nickname");
            Assert.Null(node.Attributes["Nickname"]);
            Assert.Null(node.Attributes["Secret"]);

            // No target type is passed, so Read must recover Person from the node itself.
            Person read = (Person)new XMLObjectSerializer().Read(node);
            Assert.Equal("Ann", read.Name);
            Assert.Equal(41, read.Age);
            Assert.Equal(1.75, read.Height);
            Assert.True(read.Active);
            Assert.Equal('A', read.Initial);
            // 9007199254740993 is 2^53 + 1, which a double cannot hold exactly, so this only
            // passes if the long is not routed through a double.
            Assert.Equal(9007199254740993, read.Id);
            Assert.Equal(Mood.Angry, read.Mood);
            Assert.Equal("Main Street", read.Home.Street);
            Assert.Equal(7, read.Home.Number);
            Assert.Equal(2, read.Places.Count);
            Assert.Equal("Second", read.Places[1].Street);
            Assert.Equal(2, read.Places[1].Number);
            Assert.Equal("remember", read.Note.Text);
            Assert.Null(read.Nickname);
            Assert.Null(read.Secret);
        }

        [Fact]
        public void ReadHandsOnCreationArgumentsAndReturnsNullForUnknownTypes()
        {
            XmlElement node = Save(new Owned("first"));
            // The saved owner "first" is not used: the creation argument "second" reaches the
            // constructor, so Owner reports "second".
            Assert.Equal("second", ((Owned)new XMLObjectSerializer().Read(node, "second")).Owner);

            // Pointing the type attribute at a type that cannot be loaded, and then removing the
            // attribute, must both give null rather than an exception.
            node.SetAttribute(XMLObjectSerializer.TypeAttribute, "Unknown.Type, Unknown");
            Assert.Null(new XMLObjectSerializer().Read(node));
            node.RemoveAttribute(XMLObjectSerializer.TypeAttribute);
            Assert.Null(new XMLObjectSerializer().Read(node));
        }
    }
}
