// Stand-in for the DICOM object part of the rzdcx toolkit (a COM library that can't be had here), with
// only the members DICOMHandler calls. Debian's dcmtk reads the file: dcm2xml gives each element's
// tag, VR, value and keyword, and the items of each sequence.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace rzdcxLib
{
    public interface DCXOBJ
    {
        void openFile(string path);
        DCXELMIterator iterator();
    }

    /// <summary>A DICOM data set: the elements of a file or of a sequence item.</summary>
    public class DCXOBJClass : DCXOBJ
    {
        private List<DCXELM> elements = new List<DCXELM>();

        public DCXOBJClass() { }
        internal DCXOBJClass(List<DCXELM> elements) { this.elements = elements; }

        public void openFile(string path)
        {
            MemoryStream xml;
            string messages;
            if (Dcmtk.Run("dcm2xml", "\"" + path + "\"", out xml, out messages) != 0) throw new IOException(messages.Trim());
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            elements = Read(doc.SelectSingleNode("/file-format/data-set"));
        }

        public DCXELMIterator iterator() { return new DCXELMIterator(elements); }

        /// <summary>Reads the elements and sequences of a dcm2xml data set or item.</summary>
        private static List<DCXELM> Read(XmlNode parent)
        {
            var list = new List<DCXELM>();
            foreach (XmlElement e in parent.SelectNodes("element|sequence"))
            {
                string[] tag = e.GetAttribute("tag").Split(',');
                var el = new DCXELM { Tag = unchecked((int)Convert.ToUInt32(tag[0] + tag[1], 16)) };
                // dcm2xml names unknown and private elements in words; only keywords are kept
                string name = e.GetAttribute("name");
                if (Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9]*$")) DICOM_TAGS_ENUM.Keywords[el.Tag] = name;
                VR_CODE vr;
                el.ValueRepresentation = Enum.TryParse("VR_CODE_" + e.GetAttribute("vr"), out vr) ? vr : VR_CODE.VR_CODE_UN;
                if (e.Name == "sequence")
                {
                    el.Items = new List<DCXOBJ>();
                    foreach (XmlNode item in e.SelectNodes("item")) el.Items.Add(new DCXOBJClass(Read(item)));
                }
                else el.Text = e.InnerText;
                list.Add(el);
            }
            return list;
        }
    }

    public class DCXELM
    {
        internal string Text;
        internal List<DCXOBJ> Items;

        /// <summary>(group &lt;&lt; 16) | element</summary>
        public int Tag { get; internal set; }
        public VR_CODE ValueRepresentation { get; internal set; }
        /// <summary>The text of the value; for a sequence, an iterator over its items.</summary>
        public object Value { get { return Items != null ? (object)new DCXOBJIterator(Items) : Text; } }
    }

    public class DCXELMIterator
    {
        private readonly List<DCXELM> list;
        private int index;
        internal DCXELMIterator(List<DCXELM> list) { this.list = list; }
        public bool AtEnd() { return index >= list.Count; }
        public DCXELM Get() { return list[index]; }
        public void Next() { index++; }
    }

    public class DCXOBJIterator
    {
        private readonly List<DCXOBJ> list;
        private int index;
        internal DCXOBJIterator(List<DCXOBJ> list) { this.list = list; }
        public bool AtEnd() { return index >= list.Count; }
        public DCXOBJ Get() { return list[index]; }
        public void Next() { index++; }
    }

    /// <summary>
    /// The tags by keyword. Cast from a tag, it prints the tag's DICOM keyword as dcmtk's dictionary
    /// gave it for the files read, and the number itself for a tag with no keyword, as an enum does.
    /// </summary>
    public struct DICOM_TAGS_ENUM
    {
        internal static readonly ConcurrentDictionary<int, string> Keywords = new ConcurrentDictionary<int, string>();
        private readonly int tag;
        private DICOM_TAGS_ENUM(int tag) { this.tag = tag; }
        public static explicit operator DICOM_TAGS_ENUM(int tag) { return new DICOM_TAGS_ENUM(tag); }
        public override string ToString()
        {
            string name;
            return Keywords.TryGetValue(tag, out name) ? name : tag.ToString();
        }
    }

    public enum VR_CODE
    {
        VR_CODE_AE, VR_CODE_AS, VR_CODE_AT, VR_CODE_CS, VR_CODE_DA, VR_CODE_DS, VR_CODE_DT, VR_CODE_FD,
        VR_CODE_FL, VR_CODE_IS, VR_CODE_LO, VR_CODE_LT, VR_CODE_OB, VR_CODE_OD, VR_CODE_OF, VR_CODE_OL,
        VR_CODE_OV, VR_CODE_OW, VR_CODE_PN, VR_CODE_SH, VR_CODE_SL, VR_CODE_SQ, VR_CODE_SS, VR_CODE_ST,
        VR_CODE_SV, VR_CODE_TM, VR_CODE_UC, VR_CODE_UI, VR_CODE_UL, VR_CODE_UN, VR_CODE_UR, VR_CODE_US,
        VR_CODE_UT, VR_CODE_UV
    }
}
