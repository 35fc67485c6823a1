/*
 * Tests XMLSaver and its two section kinds against a temporary file that Dispose deletes. xUnit
 * creates a new class instance for each test, so each test gets its own path. The saver tests
 * check the root element name, section order, when the preview and completion events fire, and
 * reading into all sections or a single given one. They also check that unusable paths and
 * malformed files give false rather than an exception. The section tests check the element layout
 * written by XmlPropertiesSerializer and the round trip through XmlSerializerExtender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace OblaLia.XMLLibrary.Tests
{
    /// <summary>
    /// Mixes what the properties section must handle: string, int, bool, enum, a string left null,
    /// an ignored property and an indexer, which the expected element list shows is never written.
    /// </summary>
    public class Sample
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public bool Enabled { get; set; }
        public DayOfWeek Day { get; set; }
        public string Comment { get; set; }

        [XmlIgnore]
        public string Secret { get; set; }

        public string this[int index] { get { return Name; } }
    }

    public class XMLSaverTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's file separate.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, which covers tests whose save
            // failed.
            File.Delete(file);
        }

        /// <summary>
        /// Comment stays null and Secret is set but ignored; the section tests rely on both.
        /// </summary>
        private static Sample NewSample()
        {
            return new Sample { Name = "first", Count = 42, Enabled = true, Day = DayOfWeek.Friday, Secret = "hidden" };
        }

        #region XMLSaver

        [Fact]
        public void SaveWritesEachSectionUnderTheMainNodeBetweenTheEvents()
        {
            XMLSaver saver = new XMLSaver(file, "Settings");
            List<string> events = new List<string>();
            // Each handler records whether the file exists when it runs; the expected list shows
            // FilePreviewSaved fires before the new file is written and FileSaved after.
            saver.FilePreviewSaved += (sender, e) => events.Add("preview " + File.Exists(file));
            saver.FileSaved += (sender, e) => events.Add("saved " + File.Exists(file));
            saver.Add(new XmlPropertiesSerializer(NewSample(), "First"));
            saver.Add(new XmlPropertiesSerializer(NewSample(), "Second"));

            Assert.True(saver.Save());

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("Settings", doc.DocumentElement.Name);
            // Sections appear in the order they were added.
            Assert.Equal(new[] { "First", "Second" }, doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(x => x.Name));
            Assert.Equal(new[] { "preview False", "saved True" }, events);
        }

        [Fact]
        public void ReadHandsTheMainNodeToAllSectionsOrToTheOneGiven()
        {
            XMLSaver saver = new XMLSaver(file, "Settings");
            saver.Add(new XmlPropertiesSerializer(NewSample(), "First"));
            saver.Add(new XmlPropertiesSerializer(NewSample(), "Second"));
            saver.Save();

            Sample first = new Sample();
            Sample second = new Sample();
            XMLSaver reader = new XMLSaver(file, "Settings");
            List<string> events = new List<string>();
            reader.FilePreviewRead += (sender, e) => events.Add("preview");
            // FileRead fires after both sections are filled, so its handler already sees "first"
            // in each, and FilePreviewRead fires before it.
            reader.FileRead += (sender, e) => events.Add("read " + first.Name + " " + second.Name);
            reader.Add(new XmlPropertiesSerializer(first, "First"));
            reader.Add(new XmlPropertiesSerializer(second, "Second"));

            Assert.True(reader.Read());
            Assert.Equal(new[] { "preview", "read first first" }, events);

            Sample third = new Sample();
            // The single-section overload reads a section that was never added to this saver and
            // still fills it.
            Assert.True(reader.Read(new XmlPropertiesSerializer(third, "Second")));
            Assert.Equal("first", third.Name);
        }

        [Fact]
        public void SaveAndReadReturnFalseForAFileThatCannotBeUsed()
        {
            XmlPropertiesSerializer section = new XmlPropertiesSerializer(new Sample(), "First");
            // This path treats the temporary file as a directory that does not exist, so the file
            // can be neither created nor opened.
            XMLSaver saver = new XMLSaver(Path.Combine(file, "missing.xml"), "Settings");
            bool saved = false;
            saver.FileSaved += (sender, e) => saved = true;
            saver.Add(section);

            Assert.False(saver.Save());
            // FileSaved is not raised when saving fails.
            Assert.False(saved);
            Assert.False(saver.Read());
            Assert.False(saver.Read(section));

            // FileName can be changed after construction; an existing file whose text is not XML
            // must also give false from both Read overloads.
            File.WriteAllText(file, "not xml");
            saver.FileName = file;
            Assert.False(saver.Read());
            Assert.False(saver.Read(section));
        }

        #endregion

        #region Sections

        [Fact]
        public void PropertiesSerializerWritesReadablePropertiesAndReadsThemBack()
        {
            XMLSaver saver = new XMLSaver(file, "Settings");
            saver.Add(new XmlPropertiesSerializer(NewSample(), "Sample"));
            saver.Save();

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode section = doc.DocumentElement["Sample"];
            // One element per readable, non-ignored, non-indexed property, in declaration order;
            // the indexer and Secret are skipped.
            Assert.Equal(new[] { "Name", "Count", "Enabled", "Day", "Comment" }, section.ChildNodes.Cast<XmlNode>().Select(x => x.Name));
            // Each element stores its type in a Type attribute and its value in a Value attribute;
            // enums are stored by name and a null string as the text "null".
            Assert.Equal("System.DayOfWeek", section["Day"].Attributes["Type"].Value);
            Assert.Equal("Friday", section["Day"].Attributes["Value"].Value);
            Assert.Equal("null", section["Comment"].Attributes["Value"].Value);

            Sample read = new Sample { Comment = "to be cleared", Secret = "kept" };
            // Clear drops the earlier section, so this read fills only the new one.
            saver.Clear();
            saver.Add(new XmlPropertiesSerializer(read, "Sample"));
            Assert.True(saver.Read());
            Assert.Equal("first", read.Name);
            Assert.Equal(42, read.Count);
            Assert.True(read.Enabled);
            Assert.Equal(DayOfWeek.Friday, read.Day);
            // The stored "null" overwrites "to be cleared" with null, while the ignored Secret
            // keeps "kept".
            Assert.Null(read.Comment);
            Assert.Equal("kept", read.Secret);
        }

        [Fact]
        public void SerializerExtenderWritesObjWithXmlSerializerAndReadsItBack()
        {
            XMLSaver saver = new XMLSaver(file, "Settings");
            // The element name goes to the constructor, and Obj is assigned afterwards and written
            // under that element through XmlSerializer.
            XmlSerializerExtender<Address> written = new XmlSerializerExtender<Address>("Address");
            written.Obj = new Address { Street = "Main Street", Number = 7 };
            saver.Add(written);
            saver.Save();

            XmlSerializerExtender<Address> read = new XmlSerializerExtender<Address>("Address");
            saver.Clear();
            saver.Add(read);
            // Read assigns a newly deserialized Address to read.Obj, which started unset.
            Assert.True(saver.Read());
            Assert.Equal("Main Street", read.Obj.Street);
            Assert.Equal(7, read.Obj.Number);
        }

        #endregion
    }
}
