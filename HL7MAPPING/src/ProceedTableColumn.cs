/*
 * Holds one column's schema, a Handled flag and the value string that will go into SQL for that
 * column. ColumnValue reads and writes the raw string, while the setter of
 * ColumnValueForInboundMessage formats the value by column type before storing it.
 */
using System;
using DAL;
namespace HL7MAPPING
{
    public class ProceedTableColumn
	{
		private TableColumn _clm;
		public TableColumn ColumnInfo
		{
			get { return _clm; }
		}

		private bool _Handled;

		public bool Handled
		{
			get { return _Handled; }
			set { _Handled = value; }
		}

		private string _ClmnValue;

		public string ColumnValue
		{
			get { return _ClmnValue; }
			set { _ClmnValue = value; }
		}

		public string ColumnValueForInboundMessage
		{
			get
			{
				switch (ColumnInfo.ColumnType)
				{
					case "char":
					case "nchar":
					case "varchar":
					case "nvarchar":
					case "ntext":
					case "text":
					case "xml":
						if (_ClmnValue == "")
							return "'" + _ClmnValue.Replace("'", "\"") + "'";
						else
							return _ClmnValue;
					default:
						return _ClmnValue;
				}
			}
			set
			{
				// Type names are matched exactly as given, so an upper-case type name falls to the
				// default branch. Text types double any embedded single quote, so O'Brien becomes
				// 'O''Brien', while date and numeric types are stored unchanged.
				switch (ColumnInfo.ColumnType)
				{
					case "char":
					case "nchar":
					case "varchar":
					case "nvarchar":
					case "ntext":
					case "text":
					case "xml":
						_ClmnValue = "'" + value.Replace("'", "''") + "'";
						break;
					case "datetime":
					case "smalldatetime":
					case "date":
						_ClmnValue = value; 
						break;
					case "int":
					case "integer":
					case "bigint":
					case "binary":
					case "bit":
					case "decimal":
					case "float":
					case "image":
					case "money":
					case "numeric":
					case "real":
					case "smallint":
					case "smallmoney":
					case "timestamp":
					case "tinyint":
					case "sql_variant":
					case "varbinary":
					case "uniqueidentifier":
						_ClmnValue = value;
						break;
					default:
						// Unlisted types are quoted as well, but their embedded single quotes
						// become double-quote characters instead of being doubled.
						_ClmnValue = "'" + value.Replace("'", "\"") + "'";
						break;
				}
			}
		}

		//-------
		public ProceedTableColumn(TableColumn Clmn)
		{
			_clm = Clmn;
			_ClmnValue = "";
			_Handled = false;
		}

	}
}
