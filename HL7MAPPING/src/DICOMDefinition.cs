/*
 * Keeps a list of definitions and stores them in one XML file; each definition is a named set of
 * tag/value pairs tied to a copied source file. The handler loads every Definition element through
 * the XmlNode constructors. Edits act on the one definition made current by NewDefinition or
 * StartEdit. SaveToXML writes everything back through each GetMyXML when the handler or any
 * definition is flagged as changed. An incoming XML message is matched by checking every pair of a
 * definition against it, and the first definition that matches wins. Definitions left without a
 * name or fields are hidden from listings and removed, with their source file, on save.
 */
using System;
using System.Collections.Generic;
using System.Xml;
namespace HL7MAPPING
{
    //===========
    public class DICOMDefinitionField
    {
        //-------
        public string Tag
        {
            get;
            set;
        }
        //-------
        public string Value
        {
            get;
            set;
        }

        //-------
        public DICOMDefinitionField(string pTag, string pValue)
        {
            Tag = pTag;
            Value = pValue;
        }

        //-------
        public DICOMDefinitionField(XmlNode field)
        {
            // Expects Tag and Value child elements, the shape GetMyXML writes; if a child is
            // missing, SelectSingleNode returns null and the InnerText read throws.
            XmlNode dNode = field.SelectSingleNode("Tag");
            Tag = dNode.InnerText;
            dNode = field.SelectSingleNode("Value");
            Value = dNode.InnerText;
        }

        //-------
        public XmlNode GetMyXML(XmlDocument doc)
        {
            // Builds a Field element whose Tag and Value children come in the order the XmlNode
            // constructor reads them back. The node is created by doc but not attached, so the
            // caller must append it.
            XmlNode definition = doc.CreateNode(XmlNodeType.Element, "Field", "");
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "Tag", "");
            node.InnerText = Tag;
            definition.AppendChild(node);
            node = doc.CreateNode(XmlNodeType.Element, "Value", "");
            node.InnerText = Value;
            definition.AppendChild(node);
            return definition;
        }
    }



    //===========
    public class DICOMDefinitionForView
    {
        //-------
        public string Name
        {
            get;
            set;
        }
        //-------
        public string ID
        {
            get;
            set;
        }

        //-------
        public DICOMDefinitionForView(string pName, string pID)
        {
            // Takes the name first and the ID second, the order GetDefinitions passes them in;
            // only these two values are carried for listing, never the fields.
            ID = pID;
            Name = pName;
        }
    }
    //===========
    public class DICOMDefinition
    {
        /// <summary>
        /// Set by adding or removing a field and by the handler's SetDefinitionName;
        /// DICOMDefinitionsHandler.SaveToXML reads it to decide whether the file must be rewritten.
        /// </summary>
        public bool Changed = false;

        /// <summary>
        /// Each Tag is an XPath evaluated under the message's document element, and each Value must
        /// equal that node's text; AddDICOMDefinitionField keeps the tags unique.
        /// </summary>
        public List<DICOMDefinitionField> Fields;
        //-------
        public string Name
        {
            get;
            set;
        }
        //-------
        public string ID
        {
            get;
            set;
        }
        //-------
        public string PathToSource;

        //-------
        public DICOMDefinition(string pPathToSource, String pID)
        {
            // A new definition starts with an empty name and no fields, so GetDefinitions hides it
            // and SaveToXML deletes it until both are filled in.
            Fields = new List<DICOMDefinitionField>();
            PathToSource = pPathToSource;
            ID = pID;
            Name = "";
        }

        //-------
        public List<DICOMDefinitionField> GetFields()
        {
            // Returns new field objects rather than the stored ones, so a caller can edit the
            // copies without touching this definition or its Changed flag.
            List<DICOMDefinitionField> res = new List<DICOMDefinitionField>(); ;
            foreach (DICOMDefinitionField entry in Fields)
            {
                res.Add(new DICOMDefinitionField( entry.Tag, entry.Value));
            }
            return res;
        }

        //-------
        public DICOMDefinition(XmlNode def)
        {
            // Reads the shape GetMyXML writes: ID, Name, PathToSource and a Fields element holding
            // Field children. A missing ID, Name, PathToSource or Fields child makes the InnerText
            // or SelectNodes call throw, while an empty Fields element yields an empty list.
            XmlNode dNode = def.SelectSingleNode("ID");
            ID = dNode.InnerText;
            dNode = def.SelectSingleNode("Name");
            Name = dNode.InnerText;
            dNode = def.SelectSingleNode("PathToSource");
            PathToSource = dNode.InnerText;
            Fields = new List<DICOMDefinitionField>();
            XmlNode fNode = def.SelectSingleNode("Fields");
            XmlNodeList fList = fNode.SelectNodes("Field");
            foreach( XmlNode node in fList)
            {
                Fields.Add( new DICOMDefinitionField(node));
            }
        }

        //-------
        public XmlNode GetMyXML(XmlDocument doc)
        {
            // Produces a Definition element with its children in the order the XmlNode constructor
            // reads them; DICOMDefinitionField.GetMyXML serialises each field into the Fields
            // element.
            XmlNode definition = doc.CreateNode(XmlNodeType.Element, "Definition", "");
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "ID", "");
            node.InnerText = ID;
            definition.AppendChild(node);
            node = doc.CreateNode(XmlNodeType.Element, "Name", "");
            node.InnerText = Name;
            definition.AppendChild(node);
            node = doc.CreateNode(XmlNodeType.Element, "PathToSource", "");
            node.InnerText = PathToSource;
            definition.AppendChild(node);
            XmlNode fNode = doc.CreateNode(XmlNodeType.Element, "Fields", "");
            foreach (DICOMDefinitionField field in Fields)
            {
                fNode.AppendChild(field.GetMyXML(doc));
            }
            definition.AppendChild(fNode);
            return definition;
        }

        //-------
        public bool FindDefinitionByIdentifyingFields(XmlDocument MessXML)
        {
            // A definition with no fields matches no message at all, instead of matching every
            // message vacuously.
            if (Fields.Count == 0)
                return false;
            XmlNode oNode;
            XmlElement docNode = MessXML.DocumentElement;
            foreach( DICOMDefinitionField defField in Fields)
            {
                // A field with Tag A/B and Value X matches only when that node exists and its
                // InnerText is exactly X, compared case-sensitively; the first absent or different
                // node ends the check.
                oNode = docNode.SelectSingleNode(defField.Tag);
                if (oNode == null || oNode.InnerText != defField.Value)
                    return false;
            }
            return true;
        }

        //-------
        public void AddDICOMDefinitionField(string pTag, string pValue)
        {
            // A tag that is already present is left alone and its value is not replaced; Changed
            // is raised only when a field is actually added.
            if (FindField( pTag) == null)
            {
                Fields.Add(new DICOMDefinitionField(pTag, pValue));
                Changed = true;
            }
        }

        //-------
        public void DeleteDICOMDefinitionField(string pTag)
        {
            // Removing a tag that is not present does nothing and leaves Changed untouched.
            DICOMDefinitionField DefForDelete = FindField( pTag );
            if (DefForDelete != null)
            {
                Fields.Remove(DefForDelete);
                Changed = true;
            }
        }

        //-------
        private DICOMDefinitionField FindField(string pTag)
        {
            // Linear search with an exact, case-sensitive tag comparison; it returns the first
            // match, or null.
            foreach (DICOMDefinitionField field in Fields)
            {
                if (field.Tag == pTag)
                    return field;
            }
            return null;
        }
    }

    //===========
    public class DICOMDefinitionsHandler
    {

        /// <summary>
        /// Holds the loaded and newly created definitions in order; LoadData clears and refills it.
        /// </summary>
        public List<DICOMDefinition> DICOMDefinitions = new List<DICOMDefinition>();
        /// <summary>
        /// Tracks the addition and deletion of whole definitions. Edits inside a definition set
        /// that definition's own Changed flag, and SaveToXML checks both.
        /// </summary>
        private bool Changed=false;

        /// <summary>
        /// The definition that AddDICOMDefinitionField, DeleteDICOMDefinitionField and
        /// SetDefinitionName act on; while it is null those calls do nothing. NewDefinition and
        /// StartEdit set it, and deleting that definition clears it.
        /// </summary>
        private DICOMDefinition _CurrentDICOMDefinition;
        public DICOMDefinition CurrentDICOMDefinition
        {
            get { return _CurrentDICOMDefinition;  }
            set { _CurrentDICOMDefinition = value;  }
        }


        /// <summary>
        /// Number used for the next generated ID. NewDefinition advances it after each use, so new
        /// IDs stay distinct from the loaded ones.
        /// </summary>
        private int LastID = 0; 

        // The file that LoadData read; SaveToXML writes the definitions back to it.
        private string _PathToDefinitions = "DICOMDefinitions.xml";

        //-------
        public List<DICOMDefinitionForView> GetDefinitions()
        {
            List<DICOMDefinitionForView> definitions = new List<DICOMDefinitionForView>();
            foreach (DICOMDefinition def in DICOMDefinitions)
            {
                // Uses the same test as the keep rule in SaveToXML, so only definitions that would
                // survive a save are listed.
                if( (def.Name != "") && (def.Fields.Count > 0) )
                    definitions.Add(new DICOMDefinitionForView(def.Name, def.ID));
            }
            return definitions;
        }

        //-------
        public void LoadData(string pathToDefinitions)
        {
            DICOMDefinitions.Clear();
            Changed = false;
            XmlDocument doc = new XmlDocument();
            // The file name is fixed and only its folder comes from the caller; the combined path
            // is remembered for SaveToXML.
            _PathToDefinitions = System.IO.Path.Combine(pathToDefinitions, "DICOMDefinitions.xml");
            doc.Load(_PathToDefinitions);
            // get the root element
            XmlElement root = doc.DocumentElement;
            XmlNodeList definitionNodes = root.GetElementsByTagName("Definition");
            int num;
            DICOMDefinition item;
            foreach (XmlNode def in definitionNodes)
            {
                item = new DICOMDefinition(def);
                DICOMDefinitions.Add(item); 
                // IDs are read as DICOMDefinition_ followed by an integer. Starting from 0, loaded
                // IDs _2 and _7 leave LastID at 7 and then 8 after the loop, so the next new
                // definition gets _8. An ID without a numeric suffix makes Convert.ToInt32 throw
                // and stops the load part way.
                num = Convert.ToInt32( item.ID.Replace( "DICOMDefinition_", ""));
                if (num > LastID)
                    LastID = num;
            }
            LastID++;

        }

        //-------
        public void SaveToXML()
        {
            // The file is rewritten when the handler flag or any single definition's flag is set;
            // otherwise nothing on disk is touched.
            bool changed = Changed;
            if (!changed)
            {
                foreach (DICOMDefinition def in DICOMDefinitions)
                    if (def.Changed)
                    {
                        changed = true;
                        break;
                    }
            }
            if (changed)
            {
                XmlDocument doc = new XmlDocument();
                // The existing file is reloaded, and RemoveAll drops every child and attribute of
                // the root while the root element itself is reused.
                doc.Load(_PathToDefinitions);
                XmlElement root = doc.DocumentElement;
                root.RemoveAll();
                List<string> definitionsForDeleting = new List<string>();
                foreach (DICOMDefinition item in DICOMDefinitions)
                {
                    // Only named definitions with at least one field are written. Each of the
                    // others has its copied source file deleted, with any error swallowed, and its
                    // ID collected.
                    if (item.Name != "" && item.Fields.Count > 0)
                        root.AppendChild(item.GetMyXML(doc));
                    else
                    {
                        definitionsForDeleting.Add(item.ID);
                        try
                        {
                            if (System.IO.File.Exists(item.PathToSource))
                            System.IO.File.Delete(item.PathToSource);
                        }
                        catch { }
                    }
                }
                doc.Save(_PathToDefinitions);
                // Removal from DICOMDefinitions waits until after the foreach, because changing
                // the list while it is being enumerated would throw. Each DeleteDefinition call
                // sets Changed again.
                if (definitionsForDeleting.Count > 0)
                {
                    foreach (string defID in definitionsForDeleting)
                        DeleteDefinition(defID);
                }
            }
        }

        //-------
        public void DeleteDefinition(string DefinitionID)
        {
            // The current definition is cleared first, so later edit calls cannot reach a
            // definition that has been removed.
            if( (_CurrentDICOMDefinition != null) && (_CurrentDICOMDefinition.ID == DefinitionID) )
                    _CurrentDICOMDefinition = null;
            DICOMDefinition DefInfo = FindByID(DefinitionID);
            try
            {
                // File errors are ignored, so the definition still leaves the list even when its
                // source file cannot be deleted.
                if (System.IO.File.Exists(DefInfo.PathToSource))
                    System.IO.File.Delete(DefInfo.PathToSource);
            }
            catch { }
            DICOMDefinitions.Remove(DefInfo);
            Changed = true;
        }

        //-------
        public string NewDefinition(string PathToSource)
        {
            // The folder is relative, so it resolves against the process's current directory; it
            // is created on first use.
            string PathToNewDefinition = "DICOMTemplates";
            if (!System.IO.Directory.Exists( PathToNewDefinition  ) )
            {
                System.IO.Directory.CreateDirectory(PathToNewDefinition);
            }
            // With LastID 5 the ID is DICOMDefinition_5 and the copy is
            // DICOMTemplates/DICOMDefinition_5.dcm; an existing file of that name is overwritten.
            string defID = "DICOMDefinition_" + LastID.ToString();
            PathToNewDefinition = System.IO.Path.Combine(PathToNewDefinition, defID+".dcm");
            System.IO.File.Copy(PathToSource, PathToNewDefinition, true);
            // The stored PathToSource is the full path, while the returned string is the relative
            // one; FindIDByPath compares against the stored full path.
            DICOMDefinitions.Add(new DICOMDefinition(new System.IO.FileInfo(PathToNewDefinition).FullName, defID));
            // The new definition becomes current, so the following field and name calls apply to
            // it.
            _CurrentDICOMDefinition = DICOMDefinitions[DICOMDefinitions.Count-1];
            LastID++;
            Changed = true;
            return PathToNewDefinition;
        }

        //-------
        public void StartEdit(string DefinitionID)
        {
            // An unknown ID sets the current definition to null, which turns later edit calls into
            // no-ops.
            _CurrentDICOMDefinition = FindByID(DefinitionID);
        }

        //-------
        public DICOMDefinition FindDefinitionByIdentifyingFields(XmlDocument MessXML)
        {
            // Definitions are tried in list order and the first full match wins; the result is
            // null when none match.
            foreach (DICOMDefinition Def in DICOMDefinitions)
            {
                if (Def.FindDefinitionByIdentifyingFields(MessXML))
                    return Def;
            }
            return null;
        }

        //-------
        public DICOMDefinition FindByID(string DefinitionID)
        {
            foreach( DICOMDefinition Def in DICOMDefinitions)
            {
                if (Def.ID == DefinitionID)
                    return Def;
            }
            return null;
        }

        //-------
        public string FindIDByPath(string Path)
        {
            foreach (DICOMDefinition Def in DICOMDefinitions)
            {
                // Exact, case-sensitive string comparison, so a relative path does not match the
                // full path that NewDefinition stores; an empty string is returned when nothing
                // matches.
                if (Def.PathToSource == Path)
                    return Def.ID;
            }
            return "";
        }

        //-------
        public void AddDICOMDefinitionField(string pTag, string pValue)
        {
            if( _CurrentDICOMDefinition != null)
                _CurrentDICOMDefinition.AddDICOMDefinitionField(pTag, pValue);
        }

        //-------
        public void DeleteDICOMDefinitionField(string pTag)
        {
            if (_CurrentDICOMDefinition != null)
                _CurrentDICOMDefinition.DeleteDICOMDefinitionField(pTag);
        }

        //-------
        public void SetDefinitionName(string Text)
        {
            if (_CurrentDICOMDefinition != null)
            {
                // Renaming marks the definition itself as changed rather than the handler, and
                // SaveToXML picks this up through its per-definition check.
                _CurrentDICOMDefinition.Name = Text;
                _CurrentDICOMDefinition.Changed = true;
            }
        }

    }
}
