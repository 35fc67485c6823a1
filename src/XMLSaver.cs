/*
 * Collects several self-serializing objects and stores them together in one XML file under a root
 * element named by MainNode. Save writes each registered object into that root in registration
 * order. Read loads the file, finds the root and hands it to every object, which picks out its own
 * content. Events fire around both operations with the file name as their argument, and changes to
 * FileName and MainNode raise PropertyChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;
using System.Xml.Serialization;

namespace OblaLia.XMLLibrary
{
    public class XMLSaver : ISaveableWithFileName, INotifyPropertyChanged
    {
        /// <summary>
        /// Insertion order is the order in which objects are written and read.
        /// </summary>
        private List<IExtendedXmlSerializable> xmlSavers = new List<IExtendedXmlSerializable>();

        public IEnumerable<IExtendedXmlSerializable> XMLSavers { get { return xmlSavers; } }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                NotifyPropertyChange("FileName");
            }
        }

        private string mainNode;

        public string MainNode
        {
            get { return mainNode; }
            set
            {
                mainNode = value;
                NotifyPropertyChange("MainNode");
            }
        }

        /// <summary>
        /// Fields are assigned directly, so construction raises no PropertyChanged.
        /// </summary>
        public XMLSaver(string fileName, string mainNode)
        {
            this.fileName = fileName;
            this.mainNode = mainNode;
        }

        public void Add(IExtendedXmlSerializable saver)
        {
            xmlSavers.Add(saver);
        }

        public bool Remove(IExtendedXmlSerializable saver)
        {
            return xmlSavers.Remove(saver);
        }

        public void Clear()
        {
            xmlSavers.Clear();
        }



        #region ISaveable
        /// <summary>
        /// FilePreviewSaved fires before the file is opened, even if opening then fails. Returns
        /// false only when the writer can't be created; an exception from a saver propagates after
        /// the writer is closed, and FileSaved doesn't fire.
        /// </summary>
        public bool Save()
        {
            PropertyChangedEventHandler hndlr = FilePreviewSaved;
            if (hndlr != null) hndlr(this, new PropertyChangedEventArgs(fileName));
            XmlWriterSettings writersettings = new XmlWriterSettings();
            writersettings.Indent = true;
            XmlWriter writer;
            try
            {
                writer = XmlWriter.Create(fileName, writersettings);
            }
            catch
            {
                return false;
            }

            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(mainNode);
                foreach (IXmlSerializable saver in xmlSavers)
                {
                    saver.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            finally
            {
                // Closing releases the file even when a saver throws.
                writer.Close();
            }

            PropertyChangedEventHandler hndlr2 = FileSaved;
            if (hndlr2 != null) hndlr2(this, new PropertyChangedEventArgs(fileName));
            return true;
        }
        
        /// <summary>
        /// Returns false when the file can't be loaded or has no root named MainNode;
        /// FilePreviewRead fires only after a successful load, and FileRead fires only after every
        /// saver has been given the root.
        /// </summary>
        public bool Read()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, Load doesn't fetch external resources that the file references.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(fileName);
            }
            catch
            {
                return false;
            }

            PropertyChangedEventHandler hndlr = FilePreviewRead;
            if (hndlr != null) hndlr(this, new PropertyChangedEventArgs(fileName));
        
            
            XmlNode node;

            try
            {
                // Takes the first child element of the document with this name, which is the root
                // when the names match; otherwise the null check below returns false.
                node = xmlDoc[mainNode];
            }
            catch
            {
                return false;
            }
            if (node == null)
                return false;

            // A saver that throws is logged to debug output and the rest still read, so true can
            // come back after a partial failure.
            foreach (IExtendedXmlSerializable saver in xmlSavers)
            {
                try
                {
                    saver.ReadXml(node);
                }
                catch
                {
                    System.Diagnostics.Debug.WriteLine("Not successful read from xml for object : " + saver.ToString());
                }
            }

            PropertyChangedEventHandler hndlr2 = FileRead;
            if (hndlr2 != null)  hndlr2(this, new PropertyChangedEventArgs(fileName));
            
            return true;
        }

        /// <summary>
        /// Reads one saver from the same file whether or not it is registered; it raises no
        /// FileRead and lets the saver's exceptions propagate.
        /// </summary>
        public bool Read(IExtendedXmlSerializable saver)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(fileName);
            }
            catch
            {
                return false;
            }

            PropertyChangedEventHandler hndlr = FilePreviewRead;
            if (hndlr != null) hndlr(this, new PropertyChangedEventArgs(fileName));

            XmlNode node;

            try
            {
                node = xmlDoc[mainNode];
            }
            catch
            {
                return false;
            }
            if (node == null)
                return false;

            saver.ReadXml(node);
           
            return true;
        }


        public event PropertyChangedEventHandler FileSaved;
        public event PropertyChangedEventHandler FileRead;

        public event PropertyChangedEventHandler FilePreviewRead;
        public event PropertyChangedEventHandler FilePreviewSaved;
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChange(string propertyName)
        {
            PropertyChangedEventHandler hndlr = PropertyChanged;
            if (hndlr != null)
            {
                hndlr(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
