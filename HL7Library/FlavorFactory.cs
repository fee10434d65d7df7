using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using IHL7;

namespace HL7Library
{
    /// <summary>
    /// Creates the flavor (the definitions of one HL7 version) from the files of a folder:
    /// msgRules&lt;version&gt; and segDefs&lt;version&gt;, the files that the definition parsers of
    /// HL7Part read too.
    /// </summary>
    public static class FlavorFactory
    {
        /// <summary>
        /// The version is the file extension, with or without its leading dot (".v25" or "v25").
        /// </summary>
        public static IFlavor CreateFlavor(string folder, string version, string segmentSeparator)
        {
            if (!version.StartsWith("."))
                version = "." + version;
            return new Flavor(folder, version, segmentSeparator);
        }
    }

    /// <summary>
    /// A field of a segment definition: its data type and its name (the element name in XML).
    /// </summary>
    internal class FieldDefinition
    {
        public string Type;
        public string Name;
    }

    /// <summary>
    /// A segment or a group of an event structure. Children is null for a segment.
    /// IndexPath is the position in the event structure, such as "5" or "11.1".
    /// </summary>
    internal class StructureElement
    {
        public string Name;
        public bool Repeats;
        public string IndexPath;
        public List<StructureElement> Children;
    }

    internal class Flavor : IFlavor
    {
        internal readonly string SegmentSeparator;
        internal readonly Dictionary<string, List<FieldDefinition>> Segments = new Dictionary<string, List<FieldDefinition>>();
        internal readonly Dictionary<string, List<StructureElement>> Events = new Dictionary<string, List<StructureElement>>();

        /// <summary>
        /// segDefs: a line not starting with a digit names a segment; the lines under it that start
        /// with a digit are its fields, "number type name".
        /// msgRules: "EVENT: structure", the structure in the abstract message syntax of the
        /// standard: [ ] optional, { } repeating, NAME( ... ) a group.
        /// </summary>
        public Flavor(string folder, string version, string segmentSeparator)
        {
            SegmentSeparator = segmentSeparator;

            List<FieldDefinition> fields = null;
            string segment = "";
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "segDefs" + version)))
            {
                if (line.Trim() == "")
                    continue;
                if (!char.IsDigit(line[0]))
                {
                    fields = new List<FieldDefinition>();
                    segment = line.Trim();
                    Segments[segment] = fields;
                }
                else if (fields != null)
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    FieldDefinition field = new FieldDefinition();
                    field.Type = parts.Length > 1 ? parts[1] : "ST";
                    field.Name = parts.Length > 2 ? parts[2] : segment + "." + parts[0];
                    fields.Add(field);
                }
            }

            foreach (string line in File.ReadAllLines(Path.Combine(folder, "msgRules" + version)))
            {
                int sep = line.IndexOf(":");
                if (sep < 0)
                    sep = line.IndexOf(";");
                if (sep < 0)
                    continue;
                List<string> tokens = new List<string>();
                foreach (Match m in Regex.Matches(line.Substring(sep + 1), @"[{()]|\w+"))
                    tokens.Add(m.Value);
                int pos = 0;
                Events[line.Substring(0, sep).Trim()] = ParseGroup(tokens, ref pos, "");
            }
        }

        private static List<StructureElement> ParseGroup(List<string> tokens, ref int pos, string path)
        {
            List<StructureElement> elements = new List<StructureElement>();
            bool repeats = false;
            while (pos < tokens.Count && tokens[pos] != ")")
            {
                string token = tokens[pos++];
                if (token == "{")
                {
                    repeats = true;
                    continue;
                }
                StructureElement el = new StructureElement();
                el.Name = token;
                el.Repeats = repeats;
                el.IndexPath = path + (elements.Count + 1);
                repeats = false;
                if (pos < tokens.Count && tokens[pos] == "(")
                {
                    pos++;
                    el.Children = ParseGroup(tokens, ref pos, el.IndexPath + ".");
                    pos++;
                }
                elements.Add(el);
            }
            return elements;
        }

        /// <summary>
        /// The field definitions of a segment; empty for a segment that segDefs doesn't name.
        /// </summary>
        internal List<FieldDefinition> FieldsOf(string segment)
        {
            List<FieldDefinition> fields;
            return Segments.TryGetValue(segment, out fields) ? fields : new List<FieldDefinition>();
        }

        public IMessage CreateMessage()
        {
            return new Message(this);
        }
    }
}
