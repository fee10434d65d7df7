using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

/// <summary>
/// Summary description for HL7Type.
/// </summary>
public class HL7Type
{
    private string _TypeName;
	/// <summary>
	/// Composite types have child names and child type descriptors.
	/// </summary>
    private bool _IsComposite;
    /// <summary>
    /// Array of child names which declare another composite types or simple types.
    /// </summary>
    private List<string> _ChildNames;
    /// <summary>
    /// Editing only by function FillChilds. It is filled in load of xml.
    /// </summary>
    private List<HL7Type> _ChildTypes;

    /* Properties */
    public string TypeName { get { return _TypeName; } set { _TypeName = value; } }
    public bool IsComposite { get { return _IsComposite; } set { _IsComposite = value; } }
    /// <summary>
    /// Only valid for composite types; for simple types the child list is never created.
    /// </summary>
    public int ChildCount { get { return _ChildTypes.Count; } }

    /// <summary>
    /// Constructor is filling all information about type.
    /// </summary>
    /// <param name="pTypeName">Type name string.</param>
    /// <param name="pIsComposite">true if is composite type, false - simple.</param>
    /// <param name="ChildNodes">child nodes in XML file, used only for composite types.</param>
    public HL7Type(string pTypeName, bool pIsComposite, XmlNodeList ChildNodes)
    {
        _TypeName = pTypeName;
        _IsComposite = pIsComposite;
        if (pIsComposite)
        {
            _ChildNames = new List<string>();
            _ChildTypes = new List<HL7Type>();
            foreach(XmlNode childNode in ChildNodes)
            {
                // Names are upper-cased and trimmed so they match the keys stored by the types
                // parser.
                _ChildNames.Add(childNode.Name.ToUpper().Trim());
            }
        }
    }

    public void FillChilds(HL7TypesParser pHL7TypesParser)
    {
        if (_IsComposite)
        {
            //Resolve the child type descriptors by name; a name that is not found keeps its place as null.
            HL7Type childType = null;
            foreach (string childName in _ChildNames)
            {
                childType = pHL7TypesParser.FindTypeByName(childName);
                _ChildTypes.Add( childType );
            }
        }
    }

    public void ToXml(XmlDocument V2Xml, XmlNode fldNode, string HL7Text, string ComponentSeparator, string SubComponentSeparator)
    {
        if (IsComposite) //v2 composite type
        {
            string[] components = HL7Text.Split(new string[] { ComponentSeparator }, StringSplitOptions.None);//split string to components (subNodes)
            XmlNode tNode;
            // j counts every component, including empty ones, so each element name keeps its
            // position: "A^^C" gives TYPE.1 and TYPE.3.
            int j = 1;
            for (int i=0; i<components.Length; i++)
            {
                if (components[i].Trim() != String.Empty)
                {
                    tNode = V2Xml.CreateNode(XmlNodeType.Element, TypeName + "." + j.ToString(), null);
                    // Child types are matched by index; a child whose type was not found takes the
                    // text as it is.
                    if (ChildCount > i && _ChildTypes[i] != null) //children data
                    {
                        if (_ChildTypes[i].IsComposite) //composite
                        {
                            // A composite child is split again by the subcomponent separator, and
                            // "?" becomes the separator one level further down.
                            _ChildTypes[i].ToXml(V2Xml, tNode, components[i].Trim(), SubComponentSeparator, "?");
                        }
                        else //not composite - plain text
                        {
                            // Plain children keep the untrimmed text; only the emptiness test and
                            // the composite branch use the trimmed value.
                            tNode.InnerText = components[i];
                        }
                    }
                    else
                    {
                        tNode.InnerText = components[i];
                    }
                    fldNode.AppendChild(tNode);
                }
                j++;
            }
        }
        else //not composite - put data into tag
        {
            // A simple type writes the whole text into the field node without splitting it.
            fldNode.InnerText = HL7Text;
        }
    }
}
