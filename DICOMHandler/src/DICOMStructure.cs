using System;
using System.Xml;
using System.IO;
using rzdcxLib;

namespace DICOMHandler
{
     /// <summary>
    /// structure that reflects the DICOM file structure and prfioles DICOM files
    /// </summary>
    public class DICOMStructure
    {
        /// <summary>
        /// return an xml document that describes the DICOM file
        /// </summary>
        /// <param name="PathToDICOM">Path to the DICOM file</param>
        /// <param name="StructureOnly">Build only the DICOM file structure. No data is returned</param>
        /// <param name="MainLevelOnly">Build only the main structure level. No sequnce levles are built. The elements keep their values unless StructureOnly is set</param>
        /// <param name="FileID">The ID of the file</param>
        /// <returns></returns>
        public static XmlDocument LoadStructure(string PathToDICOM, bool StructureOnly, bool MainLevelOnly, string FileID)
        {
            if (!File.Exists(PathToDICOM)) throw new Exception(String.Format("File '{0}' doesn't exist", PathToDICOM));
            XmlDocument root = new XmlDocument();            
            XmlElement DICOM = (XmlElement)root.AppendChild(root.CreateElement("DICOM"));
            //file id
            XmlNode node;
            if (!MainLevelOnly)
            {
                node = root.CreateNode(XmlNodeType.Element, "file_id", "");
                XmlAttribute att = root.CreateAttribute("tag");
                att.Value = "-1001";
                node.Attributes.Append(att);
                att = root.CreateAttribute("type");
                att.Value = "ID";
                node.Attributes.Append(att);
                node.InnerText = FileID;
                DICOM.AppendChild(node);
            }
            DCXOBJ obj = new DCXOBJClass();
            try 
            {
                obj.openFile(PathToDICOM);                 
            }
            catch (Exception)
            {
                if(System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                // Any failure to open is reported the same way, without the library's own message.
                throw new Exception("Not valid DICOM file");
            }
            DCXELMIterator elIt = obj.iterator(); 
            try
            {
                LoadFromIterator(elIt, root, DICOM, StructureOnly, MainLevelOnly);
            }
            finally
            {
                // Releases the COM iterator and the DCXOBJ that holds the opened file at once, also
                // when loading fails, instead of waiting for the finalizer. Objects that aren't COM
                // objects are left to the garbage collector.
                if(elIt != null && System.Runtime.InteropServices.Marshal.IsComObject(elIt)) System.Runtime.InteropServices.Marshal.ReleaseComObject(elIt);
                if(System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
            }
            return root;            
        }
        /// <summary>
        /// loads the DICOM file structure
        /// </summary>
        /// <param name="elIt"> dcx Element iterator </param>
        /// <param name="doc"> The XML document to load the structure to </param>
        /// <param name="Alias">The XmlNode to load the structuer under</param>
        /// <param name="StructureOnly">Return only the DICOM file structure. No data is returned</param>
        /// <param name="MainLevelOnly">Build only the main structure level. No sequnce levles are built. The elements keep their values unless StructureOnly is set</param>
        private static void LoadFromIterator(DCXELMIterator elIt, XmlDocument doc, XmlNode Alias, bool StructureOnly, bool MainLevelOnly)
        {            
            DCXELM el = null;  
            //if a sequence is found move it to the bottom, plain elements are inserted before it
            XmlNode node;
            string TagName, elValue;
            // Child index of the first sequence node under Alias, or -1 while no sequence has been
            // added. Plain elements are inserted before it so sequences stay at the bottom.
            int BulkGroupIndex = -1;
            while (!elIt.AtEnd())
            {
                el = elIt.Get();
                try 
                {
                    TagName = ((DICOM_TAGS_ENUM)el.Tag).ToString();
                    // Enum names that start with a digit can't be XML element names, so the raw
                    // numeric tag is used instead, as it is for tags missing from the enum.
                    if (Char.IsDigit(TagName[0])) TagName = "Tag_" + el.Tag;                    
                }
                catch (Exception) 
                {
                    TagName = "Tag_" + el.Tag;
                }
                try
                {
                    elValue = el.Value.ToString();
                }
                catch (Exception)
                {
                    // A value that can't be read becomes an empty string, so the element is still
                    // listed with its tag and type.
                    elValue = "";
                }
                node = doc.CreateNode(XmlNodeType.Element, TagName, "");
                XmlAttribute att = doc.CreateAttribute("tag");
                att.Value = el.Tag.ToString();                           
                node.Attributes.Append(att);
                if (el.ValueRepresentation == VR_CODE.VR_CODE_SQ)
                {
                    // With MainLevelOnly, sequence elements are dropped entirely rather than added
                    // as empty nodes.
                    if (!MainLevelOnly)
                    {
                        Alias.AppendChild(node);
                        // Only the first sequence sets the index; later sequences are appended
                        // after it and stay inside the bottom block.
                        if (BulkGroupIndex == -1) BulkGroupIndex = Alias.ChildNodes.Count - 1;
                        LoadSequence(el, doc, node, StructureOnly);
                    }
                }
                else
                {
                    att = doc.CreateAttribute("type");
                    // The type attribute keeps only the VR code suffix of the enum name.
                    att.Value = el.ValueRepresentation.ToString().Replace("VR_CODE_", "");
                    node.Attributes.Append(att);
                    // A structure-only load lists each element with its tag and type but without
                    // its value.
                    if (!StructureOnly) node.InnerText = elValue;
                    if (BulkGroupIndex == -1) Alias.AppendChild(node);
                    else
                    {
                        // Inserting at BulkGroupIndex pushes the sequence block down by one, so
                        // the index moves up to keep pointing at the first sequence node.
                        Alias.InsertBefore(node, Alias.ChildNodes[BulkGroupIndex]);                        
                        BulkGroupIndex++;
                    }
                }

                elIt.Next();
            }
        }
        /// <summary>
        /// loads the sequence structure of a DCXELM
        /// </summary>
        /// <param name="elAlias">DCXELM that its value is a sequence list</param>
        /// <param name="doc">The xml document to load the structure to</param>
        /// <param name="Alias">Alias for the sequence xml node</param>
        /// <param name="StructureOnly">load only fileds structure (data is not loaded) </param>
        private static void LoadSequence(DCXELM elAlias, XmlDocument doc, XmlNode Alias, bool StructureOnly)
        {
            DCXOBJIterator seqIt = elAlias.Value as DCXOBJIterator;
            if (seqIt == null) return;            
            DCXOBJ obj = null;
            // The first item reuses the sequence node that the caller has already added, so only
            // later items need a new sibling node with the same name.
            XmlNode node = Alias;
            bool first = true;
            while (!seqIt.AtEnd())
            {
                if (!first)
                {
                    // Each later item gets its own node named after the sequence and is added next
                    // to the first, under the sequence's parent.
                    node = doc.CreateNode(XmlNodeType.Element, Alias.Name, "");                
                }
                obj = seqIt.Get();
                DCXELMIterator elIt = obj.iterator();
                LoadFromIterator(elIt, doc, node, StructureOnly, false);
                if (elIt != null && System.Runtime.InteropServices.Marshal.IsComObject(elIt)) System.Runtime.InteropServices.Marshal.ReleaseComObject(elIt);
                //if it is the first item do not check if it already exists because it was added when created
                if (!first)
                {
                    //if the structure only is returned and the item we created is not different than another element under the same level
                    //we will not add it to the tree. otherwise the search will return all items as one                    
                    bool ItemIsUnique = true;
                    if (StructureOnly)
                    {
                        ItemIsUnique = true;
                        //loop thought the elements under the parent xml node. If an element with the same number of children exists and all of the new item's childnodes are found under it we will not add the new element
                        foreach (XmlNode tmpNode in Alias.ParentNode.ChildNodes)
                        {
                            // Two items count as alike when they have the same number of children
                            // and every child name of the new item is found under the other node.
                            // Values are not compared.
                            if (tmpNode.ChildNodes.Count == node.ChildNodes.Count)
                            {
                                bool SameChildren = true;
                                foreach(XmlNode tmpChild in node.ChildNodes)
                                {
                                    try
                                    {
                                        // Child names are used as XPath expressions. If a name
                                        // doesn't parse, the check throws, and that is treated as
                                        // a mismatch.
                                        if(tmpNode.SelectSingleNode(tmpChild.Name) == null)
                                        {
                                            SameChildren = false;
                                            break;
                                        }
                                    }
                                    catch (Exception) {SameChildren = false; break;}
                                }
                                if (SameChildren)
                                {
                                    ItemIsUnique = false;
                                    break;                                    
                                }
                            }                            
                        }
                    }
                    //if the structure should be created or a unique item found, create a bulk of data
                    if (ItemIsUnique) Alias.ParentNode.AppendChild(node);
                }
                first = false;
                seqIt.Next();
            }
        }
    }
}
