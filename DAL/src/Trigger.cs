/*
 * Holds a trigger's owning table, its name and its definition text. It can be built from a
 * metadata row, where DBNull becomes an empty string, from three strings, or from another Trigger.
 * Only the name and the text can be read, since the table name has no getter.
 */
using System;
using System.Data;

namespace DAL
{
    public class Trigger
    {
        string _ParentTblName, _TriggerName, _CreateText;
        public string TriggerName { get { return _TriggerName; } }
        public string CreateText { get { return _CreateText; } }
        public Trigger(DataRow trRow)
        {
            _ParentTblName = trRow["TABLE_NAME"] != DBNull.Value ? trRow["TABLE_NAME"].ToString() : "";
            _TriggerName = trRow["TRIGGER_NAME"] != DBNull.Value ? trRow["TRIGGER_NAME"].ToString() : "";
            _CreateText = trRow["TRIGGER_DEFINITION"] != DBNull.Value ? trRow["TRIGGER_DEFINITION"].ToString() : "";
        }

        /// <summary>
        /// The strings are stored as passed, so null values stay null here, unlike in the DataRow
        /// constructor.
        /// </summary>
        public Trigger(string TableName, string triggerName, string triggerText)
        {
            _ParentTblName = TableName;
            _TriggerName = triggerName;
            _CreateText = triggerText;
        }

        public Trigger(Trigger source)
        {
            _ParentTblName = source._ParentTblName;
            _TriggerName = source._TriggerName;
            _CreateText = source._CreateText;
        }
    }
}
