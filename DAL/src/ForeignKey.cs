/*
 * Holds one foreign-key link between a child table column and a parent table key column, read from
 * a metadata DataRow or copied from another ForeignKey. In the DataRow path a DBNull in any of the
 * four columns becomes an empty string, so the getters never return null for row-built keys.
 */
using System;
using System.Data;

namespace DAL
{
    public class ForeignKey
    {
        private string _ParentTblName;  //PK table name
        private string _PK_field;   //primary key field
        private string _FK_TableName;   //FK table name
        private string _FK_field;   //FK field name

        public string ParentTableName { get { return _ParentTblName; } }
        public string PK_field { get { return _PK_field; } }
        public string FK_TableName { get { return _FK_TableName; } }
        public string FK_field { get { return _FK_field; } }

        /// <summary>
        /// Copies all four names, so TableEntry's copy constructor gets ForeignKey objects that are
        /// not shared with the source.
        /// </summary>
        public ForeignKey(ForeignKey source)
        {
            _ParentTblName = source._ParentTblName;
            _FK_TableName = source._FK_TableName;
            _FK_field = source._FK_field;
            _PK_field = source._PK_field;
        }

        /// <summary>
        /// The row must have PK_Table, FK_Table, FK_Column and PK_Column columns, because the
        /// DataRow indexer throws for a missing column; only null values are allowed.
        /// </summary>
        public ForeignKey(DataRow FKRow)
        {
            _ParentTblName = FKRow["PK_Table"] != DBNull.Value
                        ? FKRow["PK_Table"].ToString() : "";
            _FK_TableName = FKRow["FK_Table"] != DBNull.Value
                        ? FKRow["FK_Table"].ToString() : "";
            _FK_field = FKRow["FK_Column"] != DBNull.Value
                        ? FKRow["FK_Column"].ToString() : "";
            _PK_field = FKRow["PK_Column"] != DBNull.Value
                        ? FKRow["PK_Column"].ToString() : "";
        }
    }
}
