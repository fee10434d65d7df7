/*
 * Gathers one table's schema as lists of columns, foreign keys and triggers. Each list is built
 * from a DataRow array already filtered for this table. Every row goes to the matching
 * TableColumn, ForeignKey or Trigger constructor. The copy constructor copies each item, so the
 * copy's lists and items are separate from the source. IsEqual compares two entries by column
 * names and foreign keys, FindColumnByName looks a column up without regard to case, and
 * SendToString appends a readable dump to a list the caller supplies. The properties return the
 * live lists, so a caller that edits them changes this entry.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DAL
{
    public class TableEntry
    {
        private string _TblName;
        private List<TableColumn> _ClmList;        
        private List<ForeignKey> _FKList;
        private List<Trigger> _Triggers;

        public List<Trigger> Triggers { get { return _Triggers; } }
        public string TableName { get { return _TblName; } }
        public List<ForeignKey> FKList { get { return _FKList; } }
        public List<TableColumn> ColumnsList { get { return _ClmList; } }

        public TableEntry(TableEntry source)
        {
            _TblName = source._TblName;
            _Triggers = new List<Trigger>();
            foreach (Trigger Tg in source._Triggers)
            {
                _Triggers.Add(new Trigger(Tg));
            }

            _ClmList = new List<TableColumn>();
            foreach (TableColumn clm in source._ClmList)
            {
                _ClmList.Add(new TableColumn(clm));
            }
            _FKList = new List<ForeignKey>();
            foreach (ForeignKey FK in source._FKList)
            {
                _FKList.Add(new ForeignKey(FK));
            }
        }

        /// <summary>
        /// The counts are checked first. After that, every column here must have a column in the
        /// other entry with exactly the same name, and case counts. Every foreign key here must
        /// have a match in the other entry on all four names, ignoring case. Column types,
        /// nullability, identity and triggers play no part in the result.
        /// </summary>
        public bool IsEqual(TableEntry compareWith)
        {
            if (_ClmList.Count != compareWith._ClmList.Count)
                return false;
            if (_FKList.Count != compareWith._FKList.Count)
                return false;

            //compare clm lists item by item
            foreach (TableColumn clm1 in _ClmList)
            {
                bool bFound = false;
                foreach (TableColumn clm2 in compareWith._ClmList)
                {
                    if (clm1.ColumnName == clm2.ColumnName)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                    return false;
            }

            //compare FK lists item by item
            foreach (ForeignKey fk1 in _FKList)
            {
                bool bFound = false;
                foreach (ForeignKey fk2 in compareWith._FKList)
                {
                    // All four names are upper-cased, so "orders.customerid" matches
                    // "Orders.CustomerID".
                    if (fk1.FK_TableName.ToUpper() == fk2.FK_TableName.ToUpper() &&
                        fk1.FK_field.ToUpper() == fk2.FK_field.ToUpper() &&
                        fk1.ParentTableName.ToUpper() == fk2.ParentTableName.ToUpper() &&
                        fk1.PK_field.ToUpper() == fk2.PK_field.ToUpper())
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Null or empty arrays leave empty lists rather than null ones, so IsEqual, SendToString
        /// and the copy constructor can loop over the lists without checks. Idents goes to each
        /// column so it can set its own identity flag.
        /// </summary>
        public TableEntry(string TblName, DataRow[] allColumns, DataRow[] allFKs, DataRow[] Idents, DataRow[] allTriggers)
        {
            _TblName = TblName;
            _ClmList = new List<TableColumn>();
            TableColumn clm = null;
            if (allColumns != null)
            {
                foreach (DataRow row in allColumns)
                {
                    clm = new TableColumn(row, Idents);
                    _ClmList.Add(clm);
                }
            }

            _FKList = new List<ForeignKey>();
            if (allFKs != null && allFKs.Length > 0)
            {
                ForeignKey fk = null;
                foreach (DataRow row in allFKs)
                {
                    fk = new ForeignKey(row);
                    _FKList.Add(fk);
                }
            }

            _Triggers = new List<Trigger>();
            if (allTriggers != null && allTriggers.Length > 0)
            {
                Trigger tg = null;
                foreach (DataRow row in allTriggers)
                {
                    tg = new Trigger(row);
                    _Triggers.Add(tg);
                }
            }
        }

        /// <summary>
        /// Returns the first column whose name matches without regard to case, or null if none
        /// does. For example, "customerid" finds "CustomerID". A null ToFind throws when ToUpper is
        /// called.
        /// </summary>
        public TableColumn FindColumnByName(string ToFind)
        {
            foreach (TableColumn clm in _ClmList)
            {
                if (clm.ColumnName.ToUpper() == ToFind.ToUpper())
                {
                    return clm;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds lines to rels rather than returning a string, so several tables can be written into
        /// one list in turn. Example output: "======", "TABLE NAME - Orders", "COLUMNS", "  Id,
        /// int". The FOREIGN KEYS section appears only when at least one key exists. Triggers are
        /// not written.
        /// </summary>
        public void SendToString(List<string> rels)
        {
            rels.Add("======");
            rels.Add("TABLE NAME - " + _TblName);

            rels.Add("COLUMNS");
            foreach (TableColumn clm in _ClmList)
            {
                rels.Add("  " + clm.ColumnName + ",  " + clm.ColumnType);
            }
            if (_FKList.Count > 0)
            {
                rels.Add("FOREIGN KEYS");
                foreach (ForeignKey fk in _FKList)
                {
                    rels.Add("  FK field name - " + fk.FK_field);
                    rels.Add("  Parent table name - " + fk.ParentTableName);
                    rels.Add("  PK field name - " + fk.PK_field);
                }
            }
        }
    }
}
