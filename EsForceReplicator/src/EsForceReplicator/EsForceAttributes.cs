/*
 * Holds two kinds of data in one class: a list of attribute names with an object name read from a
 * settings XML, and a metadata XML document written into a string buffer through Start, Add and
 * Stop. The parsed side supplies the field list and object name for a query. The writing side
 * turns describe results into an XML string. Start must come before Add, since Add does nothing
 * without an open writer, and Stop must come before ToXml, since only Stop completes the document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace EsForceReplicator
{
    /// <summary>
    /// The list itself holds the parsed attribute names, so an instance can be passed straight to a
    /// query as its field list.
    /// </summary>
    public class EsForceAttributes : List<String>
    {
        private string _sObject;
        private XmlWriter _metadataWriter = null;
        StringBuilder _sb = new StringBuilder();

        /// <summary>
        /// A null or empty string skips parsing, which leaves the list empty and the object name
        /// null; callers use this to get an instance only for writing metadata.
        /// </summary>
        public EsForceAttributes(String sXmlSettings)
        {
            if ((sXmlSettings != null) && (sXmlSettings.Length > 0))
            {
                ParseXmlAttributes(sXmlSettings);
            }
        }

        public string GetObjectName() {
            return _sObject;
        }
            
        void AddObject(String sObj)
        {
            if (sObj == null)
            {
                return;
            }
            if (sObj.Length == 0)
            {
                return;
            }
            _sObject = sObj;
        }

        void AddAttribute(String sAdd)
        {
            if (sAdd == null)
            {
                return;
            }
            if (sAdd.Length == 0)
            {
                return;
            }
            this.Add(sAdd);
        }

        /// <summary>
        /// Element names are matched ignoring case, and only their name attribute is read, without
        /// regard to nesting. For example, &lt;Object name="Contact"&gt;&lt;Attribute
        /// name="Id"/&gt;&lt;Attribute name="Name"/&gt;&lt;/Object&gt; gives object Contact and the
        /// list Id, Name. A later object element replaces an earlier name, and missing or empty
        /// names are skipped.
        /// </summary>
        void ParseXmlAttributes(String sXmlAttributes)
        {
            // Clearing first means the list holds only the names from this document.
            this.Clear();
            using (XmlReader reader = XmlReader.Create(new StringReader(sXmlAttributes)))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.ToLower() == "object")
                            {
                                this.AddObject(reader.GetAttribute("name"));
                                reader.MoveToElement();
                            }
                            if (reader.Name.ToLower() == "attribute")
                            {
                                this.AddAttribute(reader.GetAttribute("name"));
                            }
                            break;
                        case XmlNodeType.Text:
                            break;
                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.ProcessingInstruction:
                        case XmlNodeType.Comment:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
        }
        // metadata XML stuff
        public void Start( string sObj)
        {
            // Writes an XML declaration and opens a root Object element named by sObj; elements
            // written by Add go inside it until Stop.
            _metadataWriter = XmlWriter.Create(_sb);
            _metadataWriter.WriteStartDocument();
            _metadataWriter.WriteStartElement("Object");
            _metadataWriter.WriteAttributeString("name", sObj);
        }

        /// <summary>
        /// Closes the root element and the document so that the buffer holds the complete XML;
        /// without a prior Start it only clears the writer.
        /// </summary>
        public void Stop()
        {
            if (_metadataWriter != null)
            {
                _metadataWriter.WriteEndElement();
                _metadataWriter.WriteEndDocument();
                _metadataWriter.Close();
            }
            _metadataWriter = null;
        }

        /// <summary>
        /// An overload beside List.Add that writes metadata, not list entries: one Attribute
        /// element with name and label, ignored when no writer is open.
        /// </summary>
        public void Add(string name, string label)
        {
            if (_metadataWriter != null)
            {
                _metadataWriter.WriteStartElement("Attribute");
                _metadataWriter.WriteAttributeString("name", name);
                _metadataWriter.WriteAttributeString("label", label);
                _metadataWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns whatever the buffer holds, which is a complete document only after Stop.
        /// </summary>
        public string ToXml() { return _sb.ToString(); }
    }
}
