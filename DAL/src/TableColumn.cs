/*
 * Describes one table column from a schema DataRow, and can also copy an existing column. Values
 * that are DBNull become defaults: an empty name and type, nullable true and length -1. The
 * identity flag comes from a separate set of rows listing identity column names, which TableEntry
 * passes unchanged to every column it builds.
 */
using System;
using System.Data;

namespace DAL
{
    public class TableColumn
    {
        private string _clmName;
        private string _clmType;
        private bool _isNullable;
        private bool _IsIdentity;
        private int _clmLength;

        public string ColumnName { get { return _clmName; } }
        public string ColumnType { get { return _clmType; } }
        public bool IsNullable { get { return _isNullable; } }
        public bool IsIdentity { get { return _IsIdentity; } }
        public int ColumnLength { get { return _clmLength; } }

        public TableColumn(TableColumn source)
        {
            _clmName = source._clmName;
            _clmType = source._clmType;            
            _isNullable = source._isNullable;
            _clmLength = source._clmLength;
            _IsIdentity = source._IsIdentity;
        }

        /// <summary>
        /// Idents may be null or empty, and then the column is never marked as identity.
        /// </summary>
        public TableColumn(DataRow ClmRow, DataRow[] Idents)
        {
            _clmName = ClmRow["COLUMN_NAME"] != DBNull.Value
                         ? ClmRow["COLUMN_NAME"].ToString()
                         : "";
            _clmType = ClmRow["DATA_TYPE"] != DBNull.Value
                          ? ClmRow["DATA_TYPE"].ToString()
                          : "";            
            // "YES" or "TRUE" in any case, or "1", mean nullable, while any other text such as
            // "NO" or "0" means not nullable. A null IS_NULLABLE counts as nullable.
            if (ClmRow["IS_NULLABLE"] != DBNull.Value)
            {
                string strVal = ClmRow["IS_NULLABLE"].ToString();
                if ((strVal.ToUpper() == "TRUE") || (strVal.ToUpper() == "YES") || (strVal == "1"))
                {
                    _isNullable = true;
                }
                else
                {
                    _isNullable = false;
                }
            }
            else
            {
                _isNullable = true;
            }
            // -1 marks a column with no character length, for example an int column whose
            // CHARACTER_MAXIMUM_LENGTH is null; otherwise the value is converted to Int32.
            _clmLength = (ClmRow["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
                            ? Convert.ToInt32(ClmRow["CHARACTER_MAXIMUM_LENGTH"])
                            : -1;
            _IsIdentity = false;
            if (Idents != null && Idents.Length > 0)
            {
                // Name matching ignores case, so an IdentityName of "ID" marks a column named
                // "Id". The loop checks every row without breaking, so duplicate rows give the
                // same result.
                foreach (DataRow idR in Idents)
                {
                    if (idR["IdentityName"].ToString().ToUpper() == _clmName.ToUpper())
                    {
                        _IsIdentity = true;
                    }
                }
            }
        }
    }
}
