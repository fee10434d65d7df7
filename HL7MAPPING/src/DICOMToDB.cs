/*
 * Maps DICOM message XML into database rows by plugging two hooks into the MessageExecutor
 * pipeline. Node names are classified through the rules object's DICOM lookup, which matches only
 * on alias and message field and ignores segment and field index. InsertAdditionalValues then
 * walks the leaf elements under the message root and copies their text into mapped columns of
 * processed table rows that are still empty.
 */
namespace HL7MAPPING
{
    using System.Xml;
    using DAL;

    public class DICOMToDB :MessageExecutor
    {
        #region -- Constructor(s) --
        public DICOMToDB(string ConnectionString, HL7Rules Rules, bool FromOutbound, string SegmentSeparator) :
            base(ConnectionString, Rules, FromOutbound, SegmentSeparator)
        {
        }

        #endregion -- Constructor(s)


        protected override NodeType WhatIsNodeName( string AliasToCheck, string SegmentToCheck, string FieldToCheck,
            int FldIdx, ref MsgRule rulEntry)
        {
            return this._msgRules.WhatIsDICOMNodeName(AliasToCheck, FieldToCheck, ref rulEntry);
        }

        protected override void InsertAdditionalValues( XmlDocument msgXML )
        {
            XmlNodeList lst = msgXML.DocumentElement.ChildNodes;
            ProceedTable prTbl;
            ProceedTableColumn prCol;

            foreach (XmlNode nd in lst)
            {
                // Only direct children of the root whose single child is a text node supply
                // values; elements with nested children are skipped.
                if (nd.ChildNodes.Count == 1 && nd.ChildNodes[0].NodeType == XmlNodeType.Text)
                {
                    foreach (MsgRule rule in this._msgRules.Rules)
                    {
                        // Every rule whose message field equals the element name is applied, so
                        // one element can feed several table columns.
                        if (rule.MessageField == nd.Name)
                        {
                            prTbl = FindTableInProceedList(rule.TableName);
                            if (prTbl != null)
                            {
                                foreach (ProceedTableRow row in prTbl.ProceededRows)
                                {
                                    prCol = row.FindColumnByName(rule.TableField);
                                    if (prCol != null)
                                    {
                                        // Existing values are never overwritten. The text goes
                                        // into every processed row of the table that still has
                                        // this column null or empty, so one element can fill many
                                        // rows.
                                        if (prCol.ColumnValue == null || prCol.ColumnValue == "")
                                        {
                                            prCol.ColumnValue = nd.InnerText;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
