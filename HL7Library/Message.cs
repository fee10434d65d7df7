using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using IHL7;

namespace HL7Library
{
    /// <summary>
    /// An HL7 v2 message of a flavor. Read splits ER7 text into segments and fields and places the
    /// segments in the groups of the event's structure; WriteXML gives them as the XML that the
    /// mapping engine and the editor read.
    /// </summary>
    internal class Message : IMessage
    {
        /// <summary>
        /// A segment (Fields holds its name at 0 and field n at n; MSH-1 is the field separator)
        /// or a group (Items holds its segments and groups).
        /// </summary>
        private class Item
        {
            public string Name;
            public string IndexPath = "0";
            public List<string> Fields;
            public List<Item> Items;
        }

        private Flavor _flavor;
        private char _fieldSeparator = '|';
        private List<Item> _segments = new List<Item>();
        private List<Item> _structure = new List<Item>();
        private int _current = -1;

        public Message(Flavor flavor)
        {
            _flavor = flavor;
        }

        #region Read

        /// <summary>
        /// Segments that the event's structure has no place for (or all of them, when msgRules
        /// doesn't know the event) follow the placed ones at the top level.
        /// </summary>
        public void Read(string message)
        {
            _segments.Clear();
            _structure.Clear();
            _current = -1;
            foreach (string text in message.Split(new string[] { _flavor.SegmentSeparator }, StringSplitOptions.None))
            {
                string segment = text.Trim('\r', '\n');
                if (segment == "")
                    continue;
                if (_segments.Count == 0)
                {
                    if (segment.Length < 4 || !segment.StartsWith("MSH"))
                        throw new FormatException("The message doesn't start with an MSH segment: " + (segment.Length > 20 ? segment.Substring(0, 20) : segment));
                    _fieldSeparator = segment[3];
                }
                List<string> fields = new List<string>(segment.Split(_fieldSeparator));
                if (fields[0] == "MSH")
                    fields.Insert(1, _fieldSeparator.ToString());
                Item item = new Item();
                item.Name = fields[0];
                item.Fields = fields;
                _segments.Add(item);
            }
            if (_segments.Count == 0)
                throw new FormatException("The message is empty");

            List<StructureElement> structure = FindStructure();
            int pos = 0;
            if (structure != null)
                Place(structure, _structure, ref pos);
            for (; pos < _segments.Count; pos++)
                _structure.Add(_segments[pos]);
        }

        /// <summary>
        /// The structure is looked up by message type and trigger event (ADTA01), then by the
        /// message structure of MSH-9.3 (ACK_A01 or ACK), then by the message type alone (ACK).
        /// </summary>
        private List<StructureElement> FindStructure()
        {
            string[] type = _segments[0].Fields.Count > 9 ? _segments[0].Fields[9].Split(ComponentSeparator) : new string[0];
            List<StructureElement> structure = null;
            if (type.Length > 1 && _flavor.Events.TryGetValue(type[0] + type[1], out structure))
                return structure;
            if (type.Length > 2 && _flavor.Events.TryGetValue(type[2].Replace("_", ""), out structure))
                return structure;
            if (type.Length > 0 && _flavor.Events.TryGetValue(type[0], out structure))
                return structure;
            return null;
        }

        /// <summary>
        /// Places the segments from pos on in the elements of a structure, in order: a segment
        /// takes the next segment of its name, a group takes what its own elements take, and a
        /// repeating one takes as many as follow.
        /// </summary>
        private void Place(List<StructureElement> elements, List<Item> into, ref int pos)
        {
            foreach (StructureElement el in elements)
            {
                bool placed;
                do
                {
                    placed = false;
                    if (el.Children == null)
                    {
                        if (pos < _segments.Count && _segments[pos].Name == el.Name)
                        {
                            _segments[pos].IndexPath = el.IndexPath;
                            into.Add(_segments[pos++]);
                            placed = true;
                        }
                    }
                    else
                    {
                        Item group = new Item();
                        group.Name = el.Name;
                        group.IndexPath = el.IndexPath;
                        group.Items = new List<Item>();
                        Place(el.Children, group.Items, ref pos);
                        if (group.Items.Count > 0)
                        {
                            into.Add(group);
                            placed = true;
                        }
                    }
                } while (placed && el.Repeats);
            }
        }

        #endregion

        #region Segments and fields

        private char ComponentSeparator
        {
            get
            {
                string encoding = _segments.Count > 0 && _segments[0].Fields.Count > 2 ? _segments[0].Fields[2] : "";
                return encoding.Length > 0 ? encoding[0] : '^';
            }
        }

        /// <summary>
        /// MSH-9 message type and trigger event, e.g. "ADT^A01".
        /// </summary>
        public string GetMessageType()
        {
            string[] type = _segments.Count > 0 && _segments[0].Fields.Count > 9 ? _segments[0].Fields[9].Split(ComponentSeparator) : new string[] { "" };
            return type[0] + "^" + (type.Length > 1 ? type[1] : "");
        }

        public string ReadFirstSegm()
        {
            _current = -1;
            return ReadNextSegment();
        }

        public string ReadNextSegment()
        {
            if (_current < _segments.Count)
                _current++;
            return _current < _segments.Count ? _segments[_current].Name : "";
        }

        public string ReadFieldValue(int field)
        {
            if (_current < 0 || _current >= _segments.Count || field < 1 || field >= _segments[_current].Fields.Count)
                return "";
            return _segments[_current].Fields[field];
        }

        #endregion

        #region Write

        /// <summary>
        /// ER7 text, every segment ended by the segment separator.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            string fieldSeparator = _fieldSeparator.ToString();
            foreach (Item segment in _segments)
            {
                if (segment.Name == "MSH")
                    text.Append("MSH" + fieldSeparator + string.Join(fieldSeparator, segment.Fields.GetRange(2, segment.Fields.Count - 2).ToArray()));
                else
                    text.Append(string.Join(fieldSeparator, segment.Fields.ToArray()));
                text.Append(_flavor.SegmentSeparator);
            }
            return text.ToString();
        }

        public unsafe int WriteHL7Message(byte* buffer, int maxLength)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(ToString());
            if (bytes.Length > maxLength)
                throw new ArgumentException("The message (" + bytes.Length + " bytes) is longer than " + maxLength + " bytes");
            Marshal.Copy(bytes, 0, (IntPtr)buffer, bytes.Length);
            return bytes.Length;
        }

        /// <summary>
        /// Root HL7; groups and segments by name with their IndexPath; in a segment one element per
        /// field in position order (MSH from MSH-2), named as in segDefs, with attributes type and
        /// IndexPath (the segment's, then "." and the field number) and the field's ER7 text.
        /// </summary>
        public string WriteXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("HL7"));
            foreach (Item item in _structure)
                AddItem(doc.DocumentElement, item);
            return doc.OuterXml;
        }

        private void AddItem(XmlElement parent, Item item)
        {
            XmlElement el = AddElement(parent, item.Name, item.IndexPath);
            if (item.Items != null)
            {
                foreach (Item child in item.Items)
                    AddItem(el, child);
            }
            else
                AddFields(el, item.Fields, item.IndexPath);
        }

        /// <summary>
        /// The empty structure of an event (its name without ^, as in msgRules): every group and
        /// segment once, every field of a segment, the fields' IndexPath relative to their segment.
        /// </summary>
        public string WriteMessageStructureToXML(string eventType)
        {
            List<StructureElement> structure;
            if (!_flavor.Events.TryGetValue(eventType, out structure))
                throw new ArgumentException("Event type " + eventType + " is not defined in the message definitions");
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("HL7"));
            AddStructure(doc.DocumentElement, structure);
            return doc.OuterXml;
        }

        private void AddStructure(XmlElement parent, List<StructureElement> elements)
        {
            foreach (StructureElement se in elements)
            {
                XmlElement el = AddElement(parent, se.Name, se.IndexPath);
                if (se.Children != null)
                    AddStructure(el, se.Children);
                else
                    AddFields(el, new List<string> { se.Name }, "");
            }
        }

        private void AddFields(XmlElement segment, List<string> values, string indexPath)
        {
            List<FieldDefinition> definitions = _flavor.FieldsOf(segment.Name);
            int count = definitions.Count;
            for (int n = count + 1; n < values.Count; n++)
            {
                if (values[n] != "")
                    count = n;
            }
            for (int n = segment.Name == "MSH" ? 2 : 1; n <= count; n++)
            {
                XmlElement field = AddElement(segment, n <= definitions.Count ? definitions[n - 1].Name : segment.Name + "." + n, indexPath + "." + n);
                field.SetAttribute("type", n <= definitions.Count ? definitions[n - 1].Type : "ST");
                if (n < values.Count)
                    field.InnerText = values[n];
            }
        }

        private static XmlElement AddElement(XmlElement parent, string name, string indexPath)
        {
            XmlElement el = parent.OwnerDocument.CreateElement(name);
            el.SetAttribute("IndexPath", indexPath);
            parent.AppendChild(el);
            return el;
        }

        #endregion
    }
}
