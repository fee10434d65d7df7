/*
 * Wraps one table's schema entry together with the rows to be written for it and a ToProceed flag
 * that starts false. For outbound use, the constructor creates one row from the table's column
 * list and presets each foreign-key column to "*0" through ProceedTableRow.SetFieldValue.
 * Otherwise the row list starts empty and callers fill it through ProceededRows.
 */
#region Using directives

using System.Collections.Generic;
using DAL;
#endregion

namespace HL7MAPPING
{
    //===========
    public class ProceedTable
    {
        private TableEntry _tblEntry;

        private List<ProceedTableRow> _proceededRows;
        public List<ProceedTableRow> ProceededRows
        {
            get { return _proceededRows; }
        }

        public TableEntry TableInfo
        {
            get { return _tblEntry; }
        }

        private bool _ToProceed;

        public bool ToProceed
        {
            get { return _ToProceed; }
            set { _ToProceed = value; }
        }

        //-------
        public ProceedTable(TableEntry te, bool FromOutbound)
        {
            _ToProceed = false;
            _tblEntry = te;
            _proceededRows = new List<ProceedTableRow>();
            // SetFieldValue matches column names case-insensitively and skips a foreign-key field
            // that is not among the columns. The converted value passes through the column's
            // inbound setter, so a text-typed key column stores it in quotes.
            if (FromOutbound)
            {
                _proceededRows.Add(new ProceedTableRow(te.ColumnsList));
                if (TableInfo.FKList.Count > 0)
                {
                    foreach (ForeignKey fk in TableInfo.FKList)
                        ProceededRows[0].SetFieldValue(fk.FK_field, "*0");
                }
            }
        }
    }
}
