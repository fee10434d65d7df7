/*
 * Gives the rest of the program its SQL Server access behind IDBService. It reads schema metadata
 * from the sys catalog views and runs SQL text built by string concatenation. It also inserts rows
 * from parallel column and value lists, keeps a CONFIGURATION key/value table, and drives a
 * message queue table that generated AFTER INSERT triggers fill. The constructor opens one
 * long-lived connection, which StartTransaction and CloseConnection use. Most other calls open a
 * fresh connection from the stored connection string, run one command, then close it, clear its
 * pool and dispose it. Calls with UseTransaction true join the shared transaction only between
 * StartTransaction and CommitTransaction or RollbackTransaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using IHL7;
using System.Collections.Generic;
using System.Globalization;

namespace DAL
{
    /// <summary>
    /// Holds a single optional open transaction in the trans field, so one instance should not be
    /// shared by work needing separate transactions.
    /// </summary>
    public class MSSQLDBService : IDBService
    {
        /// <summary>
        /// Set only after the constructor has opened and parsed the connection string; every
        /// per-call connection is built from this value.
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// The initial catalog wrapped in brackets, used as a three-part prefix such as
        /// [Name].sys.objects so catalog queries target that database.
        /// </summary>
        private string _DBName;
        /// <summary>
        /// Long-lived connection opened in the constructor; it hosts transactions and is reopened
        /// by StartTransaction after CloseConnection.
        /// </summary>
        private SqlConnection _connection;
        public string DataBaseName { get { return _DBName; } }

        /// <summary>
        /// Non-null only between StartTransaction and the end of CommitTransaction or
        /// RollbackTransaction; the Execute methods test it to decide whether to reuse its
        /// connection.
        /// </summary>
        private SqlTransaction trans = null;

        /// <summary>
        /// Opens the connection at once, so a bad connection string or an unreachable server throws
        /// here and no instance is created.
        /// </summary>
        public MSSQLDBService(string ConnectionString)
        {
            // The fields start empty so that the later steps only have to overwrite them.
            _ConnectionString = "";
            _DBName = "";

            _connection = new SqlConnection(ConnectionString);
            _connection.Open();

            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(ConnectionString);
            _DBName = b.InitialCatalog;
            // Only a catalog with no bracket is wrapped: "Main" becomes "[Main]", "[Main]" is
            // kept, and an empty catalog stays empty.
            if (_DBName != "" && !_DBName.Contains("["))
                _DBName = "[" + _DBName + "]";

            _ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal, for example O'Brien
        /// becomes O''Brien; null is returned as null, which string concatenation turns into
        /// nothing, so "'" + null + "'" yields ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #region Schema Information Functions

        /// <summary>
        /// Hands the caller a new open connection that the caller owns; it is meant for the
        /// overloads that take an object connection and should be given back to
        /// CloseGenericConnection.
        /// </summary>
        public System.Object GetGenericConnection()
        {
            SqlConnection cn = new SqlConnection(_ConnectionString);
            cn.Open();
            return cn;
        }

        public void CloseGenericConnection(object Connection)
        {
            // The as cast gives null for anything that is not a SqlConnection, and the next line
            // then throws NullReferenceException.
            SqlConnection cn = Connection as SqlConnection;
            cn.Close();
        }

        /// <summary>
        /// Closes the long-lived connection and empties its pool; any active transaction on it is
        /// rolled back by the server when the connection closes.
        /// </summary>
        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();

                SqlConnection.ClearPool(_connection);
            }
        }

        /// <summary>
        /// Returns user tables and views sorted by name. The Name column holds the name, but the
        /// TABLE_NAME column holds the numeric object_id. GetIdentitiesList reads the Name column
        /// from this result.
        /// </summary>
        public DataTable GetTablesList()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT name AS [Name], object_id as [TABLE_NAME]");
            sb.AppendLine(" FROM " + _DBName + ".sys.objects");
            sb.AppendLine(" WHERE (type_desc LIKE 'USER_TABLE') OR (type_desc LIKE 'VIEW')");
            sb.AppendLine(" order by [Name]");

            return GetTable("Tables", sb.ToString());
        }

        /// <summary>
        /// OBJECT_NAME and OBJECT_DEFINITION are given no database id, so they resolve the ids in
        /// the connection's current database; one row is returned per DML trigger with its full
        /// definition text.
        /// </summary>
        public DataTable GetTriggersList()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT " + _DBName + ".sys.objects.name AS TRIGGER_NAME,");
            sb.AppendLine(" OBJECT_NAME(" + _DBName + ".sys.objects.parent_object_id) AS TABLE_NAME,");
            sb.AppendLine(" OBJECT_DEFINITION(" + _DBName + ".sys.objects.object_id) AS TRIGGER_DEFINITION");
            sb.AppendLine(" FROM " + _DBName + ".sys.objects WHERE [type] = 'TR'");
            sb.AppendLine(" order by TABLE_NAME");

            return GetTable("Triggers", sb.ToString());
        }

         /// <summary>
         /// Lists every column of every object in the catalog, including system objects. The left
         /// joins keep a column even when sys.systypes has no matching type, leaving DATA_TYPE
         /// null. max_length is in bytes, so nvarchar(10) reports 20 and max types report -1.
         /// </summary>
         public DataTable GetColumnsList()
        {
            string TableCols = _DBName + ".sys.columns";
            string TableObjects = _DBName + ".sys.objects";
            string TableDataTypes = _DBName + ".sys.systypes";

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("select " + TableCols + ".name as [COLUMN_NAME],");
            sb.AppendLine(TableObjects + ".name as [TABLE_NAME],");
            sb.AppendLine(TableDataTypes + ".name as [DATA_TYPE],");
            sb.AppendLine(TableCols + ".is_nullable as [IS_NULLABLE],");
            sb.AppendLine(TableCols + ".max_length as [CHARACTER_MAXIMUM_LENGTH]");
            sb.AppendLine(" from " + TableCols);
            sb.AppendLine("left join " + TableDataTypes + " on " + TableDataTypes + ".xusertype = " + TableCols + ".user_type_id");
            sb.AppendLine("left join " + TableObjects + " on " + TableObjects + ".object_id = " + TableCols + ".object_id");
            sb.AppendLine(" order by [TABLE_NAME]");

            return GetTable("Columns", sb.ToString());
        }

        /// <summary>
        /// Builds an IN list from the Name column of AllTables, for example rows A and B give in
        /// ('A','B'). The sys views here are unqualified, so they read the connection's current
        /// database. An empty AllTables produces "in ()", which SQL Server rejects, and GetTable
        /// then returns null.
        /// </summary>
        public DataTable GetIdentitiesList(DataTable AllTables)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("select sys.objects.name as TableName, sys.columns.name as IdentityName from sys.objects ");
            sb.AppendLine("left join sys.columns on sys.columns.object_id = sys.objects.object_id");
            sb.AppendLine("where sys.columns.is_identity=1 and ");
            sb.AppendLine("sys.objects.name in (");

            // A comma goes before every name except the first, so the list never begins or ends
            // with a separator.
            for (int i = 0; i < AllTables.Rows.Count;i++ )
            {
                if (i > 0)
                {
                    sb.Append(",");
                }

                sb.Append("'" + EscapeSqlText(AllTables.Rows[i]["Name"].ToString()) + "'");
            }

            sb.AppendLine(")");

            return GetTable("Identities", sb.ToString());
        }

         /// <summary>
         /// Returns one row per column pair of each foreign key, so a two-column key yields two
         /// rows sharing one FK_id. PK_Table and PK_Column are the referenced table and column.
         /// </summary>
         public DataTable GetAllForeignKeys()
         {
             StringBuilder sb = new StringBuilder();

             string TableCols = _DBName + ".sys.columns";
             string TableObjects = _DBName + ".sys.objects";
             string TableFKCols = _DBName + ".sys.foreign_key_columns";

             sb.AppendLine("select FKs.object_id as FK_id,");
             sb.AppendLine("FKTbls.name as FK_Table,");
             sb.AppendLine("FKClms.name as FK_Column,");
             sb.AppendLine("PKTbls.name as PK_Table,");
             sb.AppendLine("PKClms.name as PK_Column");
             sb.AppendLine("from " + TableObjects + " as FKs");
             sb.AppendLine("join " + TableObjects + " as FKTbls on FKTbls.object_id = FKs.parent_object_id");
             sb.AppendLine("join " + TableFKCols + " as AllFKClms on AllFKClms.constraint_object_id = FKs.object_id");
             sb.AppendLine("join " + TableCols + " as FKClms on ((FKClms.object_id = FKTbls.object_id) and (FKClms.column_id = AllFKClms.parent_column_id))");
             sb.AppendLine("join " + TableObjects + " as PKTbls on PKTbls.object_id = AllFKClms.referenced_object_id");
             sb.AppendLine("join " + TableCols + " as PKClms on ((PKClms.object_id = PKTbls.object_id) and (PKClms.column_id = AllFKClms.referenced_column_id))");
             sb.AppendLine("where FKs.type_desc like 'FOREIGN_KEY_CONSTRAINT'");
             sb.AppendLine("ORDER BY FK_Table");

             return GetTable("FKs", sb.ToString());
         }

         #endregion

        #region Table related functions

        /// <summary>
        /// Runs on a connection the caller owns and leaves it open. The command is not given a
        /// transaction, so the connection must not have a pending local transaction or ADO.NET
        /// throws; exceptions propagate, unlike the overload below.
        /// </summary>
        public DataTable GetTable(SqlConnection conn, string TblName, string SQLText)
        {
            DataTable tbl = new DataTable(TblName);

            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = SQLText;

            SqlDataReader rd = cmd.ExecuteReader();
            tbl.Load(rd);
            rd.Close();

            return tbl;
        }

        /// <summary>
        /// Opens a connection per call and returns null on any failure, whether opening, SQL syntax
        /// or execution, so callers must check for null rather than catch. The result DataTable is
        /// named TblName.
        /// </summary>
        public DataTable GetTable(string TblName, string SQLText)
        {
            SqlConnection conn = new SqlConnection(_ConnectionString);

            try
            {
                conn.Open();

                DataTable tbl = new DataTable(TblName);

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = SQLText;

                SqlDataReader rd = cmd.ExecuteReader();
                tbl.Load(rd);
                rd.Close();
                conn.Close();

                // Clearing the pool after every call means the next call opens a new physical
                // connection instead of reusing a pooled one.
                SqlConnection.ClearPool(conn);
                conn.Dispose();

                return tbl;
            }
            catch (Exception)
            {
                // The connection may never have opened if Open threw; Close on a closed connection
                // does nothing, so cleanup runs in either case.
                conn.Close();

                SqlConnection.ClearPool(conn);
                conn.Dispose();

                return null;
            }
        }

        /// <summary>
        /// A name containing any bracket, such as [dbo].[T], is used as given; an unbracketed
        /// "dbo.T" becomes [dbo.T], which names one identifier. The returned table is null on
        /// failure, as with GetTable.
        /// </summary>
        public DataTable GetAllDataFromTable(string TableName)
        {
            if (!TableName.Contains("["))
                TableName = "[" + TableName + "]";

            return GetTable(TableName, "SELECT * FROM " + TableName);
        }

        /// <summary>
        /// WhereField and WhereValue are spliced in verbatim, so string values must arrive already
        /// quoted, as GetCONFIGURATIONValue does. The method returns the first row, or null when no
        /// row matches or anything throws.
        /// </summary>
        public DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            try
            {
                if (!TblName.Contains("["))
                    TblName = "[" + TblName + "]";

                string SQLText = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
                DataTable dt = GetTable(TblName, SQLText);

                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    return dt.Rows[0];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Transaction Functions

        /// <summary>
        /// Reopens the long-lived connection if CloseConnection closed it. SqlConnection allows one
        /// local transaction at a time, so a second call before commit or rollback throws.
        /// </summary>
        public void StartTransaction()
        {
            if (_connection.State != System.Data.ConnectionState.Open)
            {
                _connection.Open();
            }
            trans = _connection.BeginTransaction("InsertMessage");
        }

        /// <summary>
        /// On a failed commit it tries a rollback, then throws ApplicationException carrying the
        /// commit error's type and message. If the rollback also fails, that exception is thrown
        /// instead. Called with no transaction, trans.Commit throws NullReferenceException, the
        /// rollback throws too, and the caller gets a message starting "Rollback Exception Type:
        /// System.NullReferenceException".
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                trans.Commit();
            }
            catch (Exception exCommit)
            {
                try
                {
                    RollbackTransaction();
                }
                catch (Exception exRollback)
                {
                    throw new ApplicationException(exRollback.Message);
                }

                throw new ApplicationException("Commit Exception Type: " + exCommit.GetType() + Environment.NewLine + " Message: " + exCommit.Message);
            }
            finally
            {
                // Runs on every path, so after any commit attempt the Execute methods stop joining
                // a transaction and open their own connections.
                trans = null;
            }
        }

        /// <summary>
        /// Wraps any rollback failure, including a null trans, in ApplicationException with the
        /// original type and message, and always clears trans.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                trans.Rollback();
            }
            catch (Exception exRollback)
            {
                throw new ApplicationException("Rollback Exception Type: " + exRollback.GetType() + Environment.NewLine + " Message: " + exRollback.Message);
            }
            finally
            {
                trans = null;
            }
        }

        #endregion

        #region Update Session

        /// <summary>
        /// Executes a scalar statement and returns the result, using a new connection
        /// </summary>
        /// <param name="SQLText">SQL statement text</param>
        /// <param name="UseTransaction">If uses transaction</param>
        /// <returns>Object containing the data of scalar result</returns>
        public Object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            // With UseTransaction true and a transaction active, the command reuses the
            // transaction's connection and joins it. Otherwise it runs on a new connection and
            // commits on its own, even when UseTransaction is true but StartTransaction was never
            // called.
            SqlConnection conn;

            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new SqlConnection(_ConnectionString);
                conn.Open();
            }

            object val;
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                if (UseTransaction && trans != null)
                    cmd.Transaction = trans;
                cmd.CommandText = SQLText;
                val = cmd.ExecuteScalar();
            }
            finally
            {
                // Repeats the test used to choose the connection, so only a connection opened by
                // this method is closed; the shared transaction connection stays open.
                if (!(UseTransaction && trans != null))
                {
                    conn.Close();

                    SqlConnection.ClearPool(conn);
                    conn.Dispose();
                }
            }
            
            return val;
        }

        /// <summary>
        /// Executes an SQL statement on the given connection
        /// </summary>
        /// <param name="connection">SqlConnection object</param>
        /// <param name="SQLText">SQL statement text</param>
        /// <param name="UseTransaction">If uses transaction</param>
        /// <returns>The number of rows affected</returns>
        public int ExecuteQuery(object connection, string SQLText, bool UseTransaction)
        {
            SqlConnection conn = connection as SqlConnection;

            // A non-SqlConnection argument becomes null through the as cast and fails here with
            // NullReferenceException.
            SqlCommand cmd = conn.CreateCommand();
            if (UseTransaction && trans != null)
                cmd.Transaction = trans;
            cmd.CommandText = SQLText;

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes an SQL statement with new connection, without returning any result
        /// </summary>
        /// <param name="SQLText">SQL statement text</param>
        /// <param name="UseTransaction">If uses transaction</param>
        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {
            SqlConnection conn;

            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new SqlConnection(_ConnectionString);
                conn.Open();
            }

            try
            {
                ExecuteQuery(conn, SQLText, UseTransaction);
            }
            finally
            {
                if (!(UseTransaction && trans != null))
                {
                    conn.Close();

                    SqlConnection.ClearPool(conn);
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes an SQL statement with new connection, with one parameter for a value
        /// </summary>
        /// <param name="SQLText">SQL statement text</param>
        /// <param name="Parameter">The parameter that the statement names</param>
        private void ExecuteQuery(string SQLText, SqlParameter Parameter)
        {
            SqlConnection conn = new SqlConnection(_ConnectionString);
            conn.Open();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = SQLText;
                cmd.Parameters.Add(Parameter);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();

                SqlConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        #endregion

        #region Insertion and Transaction Log functions

        /// <summary>
        /// Insert a row into table of the database
        /// </summary>
        /// <param name="TableName">Table name to insert the values</param>
        /// <param name="HasIdentity">If the table has an identity column</param>
        /// <param name="columns">List of columns of the element</param>
        /// <param name="values">List of values of the element</param>
        /// <param name="SQLStr">Returned query string</param>
        /// <returns>Returns the inserted row identity</returns>
        public object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, ref string SQLStr)
        {
            object RowID = -1;
            
            TableColumn tblColumn = null;
            StringBuilder clms = new StringBuilder();
            StringBuilder vals = new StringBuilder();

            int colIndex = 1;
            string FieldValue;
            for (int i = 0; i < columns.Count; i++)
            {
                tblColumn = columns[i];
                FieldValue = values[i];

                // Ignore Identities on Insert
                if (!tblColumn.IsIdentity && ((FieldValue != "" && FieldValue != "''") || tblColumn.ColumnType.Contains("char")))
                {
                    // colIndex counts kept columns from 1, so separators go before every kept
                    // column except the first, and skipped columns leave no stray commas.
                    if (colIndex > 1)
                    {
                        clms.AppendLine(",");
                        vals.AppendLine(",");
                    }

                    clms.Append("[" + tblColumn.ColumnName + "]");
   
                    // If table columnn is binary, do a certain convert string... 
                    // (the string is filled with zeros to fit the column length if it's inferior)
                    if (tblColumn.ColumnType.Contains("binary"))
                    {
                        string colType = tblColumn.ColumnType;
                        if (tblColumn.ColumnLength > 0)
                        {
                            colType = colType + "(" + tblColumn.ColumnLength.ToString() + ")";
                        }
                        else
                        {
                            colType += "(max)";
                        }

                        try
                        {
                            // If we arrive here, we're treating a base64 string
                            byte[] buffer = Convert.FromBase64String(FieldValue);
                            // Base64 text becomes a hex literal: "AQI=" decodes to bytes 01 and
                            // 02, BitConverter gives "01-02", and the value becomes
                            // CONVERT(varbinary(16), 0x0102).
                            FieldValue = "CONVERT(" + colType + ", 0x" + BitConverter.ToString(buffer).Replace("-", "") + ")";
                        }
                        catch(Exception)
                        {
                            // Text that is not valid Base64 raises FormatException and is instead
                            // converted as a quoted, quote-doubled string literal.
                            FieldValue = "CONVERT(" + colType + ", '" + EscapeSqlText(FieldValue) + "')";
                        }
                    }

                    vals.Append(FieldValue);
                    colIndex++;
                }
            }
            
            if (!TableName.Contains("["))
                TableName = "[" + TableName + "]";
            
            // SET DATEFORMAT dmy makes plain string date literals in the values parse day first,
            // so 03/04 reads as the 3rd of April. Convert calls with style 103 do not depend on
            // it.
            string txtSQL = "SET DATEFORMAT dmy \r\n INSERT INTO " + TableName + " (" + clms.ToString() +
                                       ") \r\nVALUES\r\n (" + vals.ToString() + ")";

            // Assigned before execution and without the SCOPE_IDENTITY suffix, so the caller has
            // the exact insert text even when execution throws.
            SQLStr = txtSQL; // For error log purpose...

            if (HasIdentity)
            {
                // SCOPE_IDENTITY returns numeric, which SqlClient hands back as a boxed decimal.
                // The caller gets a decimal for identity tables and the int -1 otherwise.
                txtSQL += "; \r\nSELECT SCOPE_IDENTITY() ";
                RowID = ExecuteScalar(txtSQL, true);
            }
            else
            {
                this.ExecuteQuery(txtSQL, true);
            }

            return RowID;
        }

        /// <summary>
        /// Converts a date into SQL format
        /// </summary>
        /// <param name="dt">Date to convert</param>
        /// <returns>The SQL formated string</returns>
        public string BuildDateToSQL(DateTime dt)
        {
            return BuildDateToSQLFromValues(dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(),
                                            dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
        }

        /// <summary>
        /// Converts a date input from form into SQL format
        /// </summary>
        /// <param name="pDay">Day form</param>
        /// <param name="pMonth">Month form</param>
        /// <param name="pYear">Year form</param>
        /// <param name="pHour">Hour form</param>
        /// <param name="pMinute">Minute form</param>
        /// <param name="pSecond">Second form</param>
        /// <returns>The SQL formated string</returns>
        public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
        {
            // Style 103 reads dd/mm/yyyy, which matches the day/month/year order built here. The
            // parts are spliced in as given, without quoting or escaping.
            string str = pDay + "/" + pMonth + "/" + pYear + " " + pHour + ":" + pMinute;
            // An empty pSecond leaves the time as hours and minutes only, which style 103 also
            // accepts.
            if (pSecond != "")
            {
                str = str + ":" + pSecond;
            }

            str = "convert(DATETIME,'" + str + "',103)";

            return str;
        }

        #endregion

        #region CONFIGURATION table specific methods

        /// <summary>
        /// Gets the CONFIGURATION value for a specific configuration key
        /// </summary>
        /// <param name="ConfigKey">Configuration key</param>
        /// <param name="CheckForNotExist">Returns string "***NotExists***" if a configuration Key wasn't defined on the schema</param>
        /// <returns>The value for the specified key (empty or string "***NotExists***" if doesn't exist or if something bad happened...)</returns>
        public string GetCONFIGURATIONValue(string ConfigKey, bool CheckForNotExist)
        {
             try
             {
                 // The key is escaped and wrapped in quotes because GetOneDataRow splices
                 // WhereValue verbatim.
                 DataRow dr = GetOneDataRow("CONFIGURATION", "[Key]", "'" + EscapeSqlText(ConfigKey) + "'");
                 // A database NULL arrives as DBNull.Value, not null, so it passes this test and
                 // ToString returns "". A NULL Value therefore reads as empty rather than as not
                 // existing.
                 if ((dr != null) && (dr["Value"] != null))
                 {
                     return dr["Value"].ToString();
                 }
                 else
                 {
                     return (CheckForNotExist ? "***NotExists***" : "");
                 }
             }
             catch (Exception)
             {
             return (CheckForNotExist ? "***NotExists***" : "");
             }
         }

        /// <summary>
        /// Updates the configuration value for a specified Key
        /// </summary>
        /// <param name="ConfigKey">Configuration key</param>
        /// <param name="ConfigValue">Configuration value</param>
        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue)
        {
            // A missing key updates zero rows without error and nothing is inserted; every row
            // sharing the key is updated. Errors propagate, unlike the read path.
            ExecuteQuery("UPDATE CONFIGURATION set Value='" + EscapeSqlText(ConfigValue) + "' WHERE [Key]='" + EscapeSqlText(ConfigKey) + "'", false);
        }

        /// <summary>
        /// Updates the configuration value and description for a specified Key
        /// </summary>
        /// <param name="ConfigKey">Configuration key</param>
        /// <param name="ConfigValue">Configuration value</param>
        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue, string ConfDesc)
        {
            ExecuteQuery("UPDATE CONFIGURATION set Value='" + EscapeSqlText(ConfigValue) + "', Description = '" + EscapeSqlText(ConfDesc) + "' WHERE [Key]='" + EscapeSqlText(ConfigKey) + "'", false);
        }

        /// <summary>
        /// Deletes the specified Key row from Configuration table
        /// </summary>
        /// <param name="ConfigKey">Configuration key</param>
        public void DeleteConfigurationKey(string ConfigKey)
        {
            // Deleting a missing key affects no rows and raises no error.
            ExecuteQuery("DELETE FROM CONFIGURATION WHERE [Key]='" + EscapeSqlText(ConfigKey) + "'", false);
        }

        /// <summary>
        /// Updates the configuration value for a specified Key, using a specific connection
        /// </summary>
        /// <param name="Connection">Connection</param>
        /// <param name="ConfigKey">Configuration key</param>
        /// <param name="ConfigValue">Configuration value</param>
        public void UpdateCONFIGURATIONValue(object Connection, string ConfigKey, string ConfigValue)
        {
            // Runs on the caller's connection outside the shared transaction, because
            // UseTransaction is passed as false.
            SqlConnection conn = Connection as SqlConnection;

            ExecuteQuery(conn, "UPDATE CONFIGURATION set Value='" + EscapeSqlText(ConfigValue) + "' WHERE [Key]='" + EscapeSqlText(ConfigKey) + "'", false);
        }

        /// <summary>
        /// Inserts a new configuration value
        /// </summary>
        /// <param name="ConfigKey">Configuration key</param>
        /// <param name="ConfigValue">Configuration value</param>
        /// <param name="Description">Description</param>
        public void InsertCONFIGURATIONValue(string ConfigKey, string ConfigValue, string Description)
        {
            // All three values are quote-doubled; a null argument is stored as an empty string.
            ExecuteQuery("INSERT INTO CONFIGURATION ([Key],[Value],[Description]) VALUES ('" + EscapeSqlText(ConfigKey) + "','" + EscapeSqlText(ConfigValue) + "','" + EscapeSqlText(Description) + "')", false);
        }

        #endregion


        /// <summary>
        /// Fetches one packet by keyset paging. It returns rows with Id above LastID and State
        /// equal to NewState, in Id order, at most PacketSize of them. The caller passes the
        /// largest Id of the previous packet to continue, for example LastID 0 then the last Id
        /// returned. PacketSize 0 returns no rows.
        /// </summary>
        public DataTable GetDICOMFilesForMapping(object Connection, string TableName, string IdField, string StateField, string RelPathField, int LastID, int NewState, int PacketSize)
        {
            SqlConnection conn = Connection as SqlConnection;
            
            // TableName is spliced without brackets, while the field names are bracketed here, so
            // they must not already contain brackets.
            return GetTable(conn, TableName, "SELECT TOP(" + PacketSize.ToString() + ") * FROM " + TableName + " WHERE ([" + IdField + "] > " + LastID.ToString() + ") AND ([" + StateField + "] = " + NewState.ToString() + ") ORDER BY [" + IdField + "]");
        }

        /// <summary>
        /// Sets the state of one row on the caller's connection. Once its state differs from the
        /// value GetDICOMFilesForMapping filters on, the row no longer matches the fetch.
        /// </summary>
        public void UpdateDICOMFileAfterMapping(object Connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            SqlConnection conn = Connection as SqlConnection;

            ExecuteQuery(conn, "UPDATE " + TableName + " set [" + StateField + "]=" + NewState.ToString() + " WHERE [" + IdField + "]=" + FileID, false);
        }

        #region Internal SQL Queue Processor methods

        /// <summary>
        /// TOP(0) returns the column schema with no rows, so a missing table surfaces as a
        /// SqlException, not null. It uses the connection string passed in rather than the stored
        /// one.
        /// </summary>
        public DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            conn.Open();

            DataTable tbl = new DataTable(TableName);

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TOP(0) * FROM " + TableName;

                SqlDataReader rd = cmd.ExecuteReader();
                tbl.Load(rd);
                rd.Close();
            }
            finally
            {
                conn.Close();

                SqlConnection.ClearPool(conn);
                conn.Dispose();
            }

            return tbl;
        }

        /// <summary>
        /// Because AND binds tighter than OR, the retry and age filters apply only to the
        /// Error_General branch, and every Waiting row is returned. TOP (100) PERCENT keeps all
        /// matching rows. The result is null on failure, as with GetTable.
        /// </summary>
        public DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            StringBuilder sbGetQueue = new StringBuilder();

            sbGetQueue.AppendLine("SELECT TOP (100) PERCENT * ");
            sbGetQueue.AppendLine("FROM " + QueueTableName);
            sbGetQueue.AppendLine("WHERE (que_status = " + ((int)QueueTable.Status.Waiting).ToString() + ") OR (que_status = " + ((int)QueueTable.Status.Error_General).ToString() + ") AND ");
            if (RetryFrequency > 0)
            {
                sbGetQueue.AppendLine("(que_retry_count < " + MaximumRetries + ") AND ");
                
                // Seconds become a fraction of a day because adding a number to a datetime adds
                // days. 3600 seconds gives about 0.0417, so only rows untouched for over an hour
                // qualify. The en-US format keeps a dot as the decimal separator whatever the
                // thread culture is.
                float day = ((((float)RetryFrequency / 60f) / 60f) / 24f);
                sbGetQueue.AppendLine("(que_update_date < -" + day.ToString(new System.Globalization.CultureInfo("en-US").NumberFormat) + " + GETDATE()) ");
            }
            else
            {
                sbGetQueue.AppendLine("(que_retry_count < " + MaximumRetries + ") ");
            }

            sbGetQueue.AppendLine("ORDER BY que_id");

            return GetTable(QueueTableName, sbGetQueue.ToString());
        }

        /// <summary>
        /// Stamps que_update_date with the server time, which is the value the age filter in
        /// GetMessagesQueue compares against. It runs on a new connection outside any transaction.
        /// </summary>
        public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            StringBuilder sbUpdateQueue = new StringBuilder();

            sbUpdateQueue.AppendLine("SET DATEFORMAT dmy ");
            sbUpdateQueue.AppendLine("UPDATE " + QueueTableName + " SET ");
            sbUpdateQueue.AppendLine("que_update_date = getdate(), ");
            sbUpdateQueue.AppendLine("que_status = " + ((int)rowToUpdate.Status).ToString() + ", ");
            sbUpdateQueue.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            // Quotes are removed rather than doubled, so "can't" is stored as "cant"; a null
            // message throws NullReferenceException here.
            sbUpdateQueue.AppendLine("que_last_error_message = '" + rowToUpdate.Last_error_message.Replace("'", "") + "', ");
            sbUpdateQueue.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sbUpdateQueue.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());

            ExecuteQuery(sbUpdateQueue.ToString(), false);
        }

        /// <summary>
        /// Inserts a new message in the Queue Table
        /// </summary>
        /// <param name="QueueTableName">Queue table name</param>
        /// <param name="row">Queue row to insert</param>
        /// <param name="RemoteApplicationName">Destination application - used as que_app_name</param>
        /// <param name="RemoteApplicationFacility">Destination facility - used as que_app_facility</param>
        public void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            StringBuilder sbQueInsert = new StringBuilder();
            
            sbQueInsert.AppendLine("INSERT INTO " + QueueTableName);
            sbQueInsert.AppendLine(" ([que_status]");
            sbQueInsert.AppendLine(",[que_creation_date]");
            sbQueInsert.AppendLine(",[que_event_type]");
            sbQueInsert.AppendLine(",[que_start_table]");
            sbQueInsert.AppendLine(",[que_start_field]");
            sbQueInsert.AppendLine(",[que_start_value]");
            sbQueInsert.AppendLine(",[que_update_date]");
            sbQueInsert.AppendLine(",[que_data_type]");
            sbQueInsert.AppendLine(",[que_retry_count]");
            sbQueInsert.AppendLine(",[que_last_error_code]");
            sbQueInsert.AppendLine(",[que_last_error_message]");
            sbQueInsert.AppendLine(",[que_app_name]");
            sbQueInsert.AppendLine(",[que_app_facility])");
            sbQueInsert.AppendLine("VALUES (");
            sbQueInsert.AppendLine(((int)row.Status).ToString() + ", ");
            sbQueInsert.AppendLine("GETDATE(), ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(row.Event_type) + "', ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(row.Start_table) + "', ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(row.Start_field) + "', ");
            sbQueInsert.AppendLine(row.Start_value.ToString() + ", ");
            sbQueInsert.AppendLine("GETDATE(), ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(row.Data_type) + "', ");
            sbQueInsert.AppendLine(row.Retry_count.ToString() + ", ");
            sbQueInsert.AppendLine(row.Last_error_code.ToString() + ", ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(row.Last_error_message) + "', ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(RemoteApplicationName) + "', ");
            sbQueInsert.AppendLine("'" + EscapeSqlText(RemoteApplicationFacility) + "'");
            sbQueInsert.AppendLine(")");

            ExecuteQuery(sbQueInsert.ToString(), false);
        }

        /// <summary>
        /// Builds the script for repairing a non-existing queue table
        /// </summary>
        /// <param name="QueueTableName">Queue table name</param>
        /// <param name="AddDrop">If an existing table is dropped first</param>
        public static string GetRepairQueueTableText(string QueueTableName, bool AddDrop)
        {
            StringBuilder sb = new StringBuilder();

            if (AddDrop)
            {
                // Checks for a user table (type U) with this name in dbo, so a view or another
                // object of that name is not dropped.
                sb.AppendLine("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + QueueTableName + "]') AND type in (N'U'))");
                sb.AppendLine("DROP TABLE [dbo].[" + QueueTableName + "]\r\n");
            }

            sb.AppendLine("SET ANSI_NULLS ON");
            sb.AppendLine("SET QUOTED_IDENTIFIER ON");
            sb.AppendLine("CREATE TABLE [dbo].[" + QueueTableName + "](");
            sb.AppendLine("[que_id] [int] IDENTITY(1,1) NOT NULL,");
            sb.AppendLine("[que_status] [int] NOT NULL,");
            sb.AppendLine("[que_creation_date] [datetime] NULL CONSTRAINT [DF_HL7_QUEUE_que_creation_date]  DEFAULT (getdate()),");
            sb.AppendLine("[que_event_type] [nchar](10) NULL,");
            sb.AppendLine("[que_start_table] [nvarchar](100) NULL,");
            sb.AppendLine("[que_start_field] [nvarchar](100) NULL,");
            sb.AppendLine("[que_start_value] [int] NULL,");
            sb.AppendLine("[que_update_date] [datetime] NULL,");
            sb.AppendLine("[que_data_type] [nchar](10) NULL,");
            sb.AppendLine("[que_retry_count] [int] NULL CONSTRAINT [DF_HL7_QUEUE_que_retry_count]  DEFAULT ((0)),");
            sb.AppendLine("[que_last_error_code] [int] NULL,");
            sb.AppendLine("[que_last_error_message] [nvarchar](400) NULL,");
            sb.AppendLine("[que_app_name] [nvarchar](100) NULL,");
            sb.AppendLine("[que_app_facility] [nvarchar](100) NULL,");
            sb.AppendLine("CONSTRAINT [PK_HL7_QUEUE] PRIMARY KEY CLUSTERED");
            sb.AppendLine("(");
            sb.AppendLine("[que_id] ASC");
            sb.AppendLine(")WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]");
            sb.AppendLine(") ON [PRIMARY]");

            return sb.ToString();
        }

        /// <summary>
        /// It's used for repairing a non-existing queue table
        /// </summary>
        /// <param name="ConnectionString">Database connection string</param>
        /// <param name="QueueTableName">Queue table name</param>
        public void RepairQueueTable(string ConnectionString, string QueueTableName)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            conn.Open();

            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = GetRepairQueueTableText(QueueTableName, true);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();

                SqlConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        #endregion

         public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group)
         {
             // The literal "None" means no profile, so the dcm_profile column is omitted and left
             // to the table's default or NULL.
             if (TS_group != "None")
             {
                 ExecuteQuery("INSERT INTO [dbo].[DICOM_APPLICATIONS]([alias],[ae_title],[host],[port],[dcm_profile]) VALUES ('" + EscapeSqlText(alias) + "','" + EscapeSqlText(ae_title) + "','" + EscapeSqlText(host) + "',@port,'" + EscapeSqlText(TS_group) + "')", new SqlParameter("@port", port));
             }
             else
             {
                 ExecuteQuery("INSERT INTO [dbo].[DICOM_APPLICATIONS]([alias],[ae_title],[host],[port]) VALUES ('" + EscapeSqlText(alias) + "','" + EscapeSqlText(ae_title) + "','" + EscapeSqlText(host) + "',@port)", new SqlParameter("@port", port));
             }
         }

         /// <summary>
         /// The row is chosen by the integer id; the port goes through a parameter, as in the
         /// insert.
         /// </summary>
         public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group)
         {
             ExecuteQuery("UPDATE [dbo].[DICOM_APPLICATIONS] SET [alias] = '" + EscapeSqlText(alias) + "',[ae_title] = '" + EscapeSqlText(ae_title) + "',[host] = '" + EscapeSqlText(host) + "',[port] = @port WHERE id=" + ApplicationId.ToString(), new SqlParameter("@port", port));
         }

        #region Trigger Drop and Creation Methods

         public void DropTrigger(string triggerName)
         {
             // OBJECT_ID with type 'TR' makes the drop conditional, so dropping a missing trigger
             // is not an error.
             ExecuteQuery("IF OBJECT_ID ('" + triggerName + "','TR') IS NOT NULL DROP TRIGGER " + triggerName, false);
         }

         public string GetDropTriggerText(string TriggerName)
         {
             return "";
         }

         /// <summary>
         /// Builds an AFTER INSERT trigger on TableName that writes queue rows into
         /// [dbo].[HL7_QUEUE], a fixed name not taken from a parameter. Each row gets status 2,
         /// retry count 0, error code 0, an empty message and data type '0'. que_app_name and
         /// que_app_facility are left unset.
         /// </summary>
         public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
         {
             StringBuilder sb = new StringBuilder();

             sb.AppendLine("CREATE TRIGGER [dbo].[" + TriggerName + "]");
             sb.AppendLine("ON  [dbo].[" + TableName + "]");
             sb.AppendLine("AFTER INSERT");            
             sb.AppendLine("AS");
             sb.AppendLine("BEGIN");
             sb.AppendLine("SET NOCOUNT ON;");
             sb.AppendLine("INSERT INTO [dbo].[HL7_QUEUE]");
             sb.AppendLine("([que_status]");
             sb.AppendLine(",[que_creation_date]");
             sb.AppendLine(",[que_event_type]");
             sb.AppendLine(",[que_start_table]");
             sb.AppendLine(",[que_start_field]");
             sb.AppendLine(",[que_start_value]");
             sb.AppendLine(",[que_update_date]");
             sb.AppendLine(",[que_data_type]");
             sb.AppendLine(",[que_retry_count]");
             sb.AppendLine(",[que_last_error_code]");
             sb.AppendLine(",[que_last_error_message])");
             sb.AppendLine("SELECT");
             sb.AppendLine("2");
             sb.AppendLine(",GETDATE()");
             // Carets are removed for que_event_type, which is nchar(10), so "ADT^A01" is stored
             // as "ADTA01".
             sb.AppendLine(",'" + EventType.Replace("^", "") + "'");
             sb.AppendLine(",'" + TableName + "'");
             sb.AppendLine(",'" + FieldName + "'");
             // The bracketed field supplies each inserted row's own value as que_start_value,
             // which ties the queue entry back to the source row.
             sb.AppendLine(",[" + FieldName + "]");
             sb.AppendLine(",GETDATE()");
             sb.AppendLine(",'0'");
             sb.AppendLine(",0");
             sb.AppendLine(",0");
             sb.AppendLine(",''");

             // INSERTED holds every row of a multi-row insert, so one queue row is written for
             // each inserted row.
             if (MessTypeField == "")
             {
                 sb.AppendLine("FROM INSERTED");
             }
             else
             {
                 // Compares MessTypeField with the original EventType, carets included, so the
                 // field must hold "ADT^A01" rather than the stripped form.
                 sb.AppendLine("FROM INSERTED WHERE [" + MessTypeField + "] = '" + EventType + "'");
             }

             sb.AppendLine("END");

             return sb.ToString();
         }

         #endregion
     }
}
