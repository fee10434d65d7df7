/*
 * Loads type definitions from an XML file into a flat list of HL7Type descriptors and finds them
 * by name. Parsing runs in the constructor: simple types first, then composite types, each named
 * by its element name upper-cased and trimmed. Each composite resolves its children only after
 * every type is listed, so a child may name a type that appears later in the file.
 */
using System;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Summary description for HL7TypesParser.
/// </summary>
public class HL7TypesParser
{
    private List<HL7Type> _AllHL7Types;

    public HL7TypesParser(string PathToXML)
    {
        _AllHL7Types = new List<HL7Type>();
        ParseXML(PathToXML);
    }

    private void ParseXML(string PathToXML)
    {
        XmlDocument Xml = new XmlDocument(); 
        // With no resolver, external resources that the file references are not fetched while it
        // loads.
        Xml.XmlResolver = null;
        Xml.Load(PathToXML);

        // Parse all types and write to list of types
        _AllHL7Types.Clear();

        //Not composite types first
        XmlNode notCompositeTypes = Xml.DocumentElement.SelectSingleNode("HL7_NOT_COMPOSITE_TYPES");
        if (notCompositeTypes != null)
        {
            foreach (XmlNode nonComp in notCompositeTypes.ChildNodes)
            {
                _AllHL7Types.Add(new HL7Type(nonComp.Name.ToUpper().Trim(), false, null));
            }
        }

        //Then composite types
        XmlNode compositeTypes = Xml.DocumentElement.SelectSingleNode("HL7_COMPOSITE_TYPES");
        if (compositeTypes != null)
        {
            foreach (XmlNode composite in compositeTypes.ChildNodes)
            {
                _AllHL7Types.Add(new HL7Type(composite.Name.ToUpper().Trim(), true, composite.ChildNodes));
            }
        }

        //Fill the childs descriptors for all composite types
        foreach (HL7Type hl7Type in _AllHL7Types)
        {
            // This runs after both loops so that every name is already listed; simple types do
            // nothing here.
            hl7Type.FillChilds( this);
        }
    }

    public HL7Type FindTypeByName(string typeName)
    {
        foreach (HL7Type hl7Type in _AllHL7Types)
        {
            // The match is exact and case-sensitive, and stored names are upper-case. The first of
            // any duplicates wins, and null means not found.
            if (hl7Type.TypeName == typeName) return hl7Type;
        }
        return null;
    }
}
