/*
 * Wraps a MySQL database behind IDBService: it reads schema metadata, runs SQL text, inserts rows,
 * keeps configuration and queue tables, and builds trigger and table DDL. Most calls open a
 * temporary connection from the stored connection string, then close it, clear its pool and
 * dispose it. The long-lived _connection opened by the constructor exists to carry transactions.
 * While StartTransaction has set trans, calls made with UseTransaction true run on that
 * transaction's connection, until CommitTransaction or RollbackTransaction clears it. Methods that
 * take an object connection expect a MySqlConnection, such as one returned by
 * GetGenericConnection.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;

using MySql.Data;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System.Globalization;

namespace DAL
{
    public class MySQLDBService:IDBService 
    {
        /// <summary>
        /// Kept so each temporary connection in GetTable, ExecuteQuery and ExecuteScalar can be
        /// opened from the same settings.
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// Opened in the constructor and used here only for transactions and by CloseConnection;
        /// the other queries do not run on it.
        /// </summary>
        MySqlConnection _connection;
        /// <summary>
        /// Schema name read from the connection string's Database key; the metadata queries use it
        /// to filter INFORMATION_SCHEMA.
        /// </summary>
        private string _DBName;
        public string DataBaseName
        {
            get
            {
                return _DBName;
            }
        }
        /// <summary>
        /// Non-null only between StartTransaction and a commit or rollback; ExecuteQuery and
        /// ExecuteScalar check it to choose which connection to use.
        /// </summary>
        MySqlTransaction trans = null;

       

        public MySQLDBService(string ConnectionString)
        {
            _ConnectionString = "";
            _DBName = "";
            // The connection opens before the string is parsed, so a bad connection string or an
            // unreachable server throws here and the fields keep their empty values.
            _connection = new MySqlConnection(ConnectionString);
            _connection.Open();
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder(ConnectionString);
            _DBName = csb.Database;
            _ConnectionString = ConnectionString;
        }

        public object GetGenericConnection()
        {
            // Returns a connection that is already open; the caller owns it and should hand it
            // back to CloseGenericConnection.
            MySqlConnection conn = new MySqlConnection(_ConnectionString);
            conn.Open();
            return conn;
        }

        public void CloseGenericConnection(object Connection)
        {
            MySqlConnection Conn = Connection as MySqlConnection;
            Conn.Close();


        }

        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                // ClearPool drops the pooled physical connections for this connection string, so
                // Close really releases the server session.
                MySqlConnection.ClearPool(_connection);
           }
        }

        public DataTable GetTablesList()
        {
            StringBuilder sql = new StringBuilder();
            // The column is aliased to Name so the result is sorted by it and callers can read it
            // under that name.
            sql.AppendLine("SELECT TABLE_NAME AS `Name` FROM INFORMATION_SCHEMA.TABLES");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by `Name`");
            return GetTable("Tables", sql.ToString());
        }

        public DataTable GetTriggersList()
        {

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM INFORMATION_SCHEMA.TRIGGERS");
            sql.AppendLine(" WHERE TRIGGER_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by EVENT_OBJECT_TABLE");
            DataTable dt = GetTable("AllTriggers", sql.ToString());
            // The raw INFORMATION_SCHEMA rows are reduced to three string columns. If the schema
            // has no triggers, the returned table has these columns and no rows.
            DataTable retT = new DataTable("Triggers");
            retT.Columns.Add(new DataColumn("TRIGGER_NAME"));
            retT.Columns.Add(new DataColumn("TABLE_NAME"));
            retT.Columns.Add(new DataColumn("TRIGGER_DEFINITION"));
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow rw = retT.NewRow();
                    rw["TRIGGER_NAME"] = dr["TRIGGER_NAME"].ToString();
                    rw["TABLE_NAME"] = dr["EVENT_OBJECT_TABLE"].ToString();
                    StringBuilder sb = new StringBuilder();
                    // Rebuilds a CREATE TRIGGER statement from its stored parts: timing and event
                    // (for example AFTER INSERT), the table, FOR EACH ROW, and then the body from
                    // ACTION_STATEMENT.
                    sb.AppendLine("CREATE TRIGGER " + dr["TRIGGER_NAME"].ToString());
                    sb.AppendLine(dr["ACTION_TIMING"].ToString() + " " + dr["EVENT_MANIPULATION"].ToString());
                    sb.AppendLine("ON " + dr["EVENT_OBJECT_TABLE"].ToString());
                    sb.AppendLine("FOR EACH ROW ");
                    sb.AppendLine(dr["ACTION_STATEMENT"].ToString());
                    rw["TRIGGER_DEFINITION"] = sb.ToString(); ;


                    retT.Rows.Add(rw);
                }
            }
            // Marks the new rows as unchanged, so a caller that looks for pending changes sees
            // none.
            retT.AcceptChanges();
            return retT;
        }
        public DataTable GetColumnsList()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select COLUMN_NAME,TABLE_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH");
            sql.AppendLine(" from INFORMATION_SCHEMA.COLUMNS");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine(" order by TABLE_NAME");

            return GetTable("Columns", sql.ToString());
        }

        public DataTable GetIdentitiesList(DataTable AllTables)
        {

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT TABLE_NAME as TableName, COLUMN_NAME as IdentityName");
            sql.AppendLine(" FROM INFORMATION_SCHEMA.COLUMNS");
            sql.AppendLine(" WHERE TABLE_SCHEMA = '" + _DBName + "'");
            // Identity columns are found by the auto_increment flag in EXTRA, so the result has
            // one row for each such column.
            sql.AppendLine("AND EXTRA like '%auto_increment%'");

            return GetTable("Identities", sql.ToString());
        }

        public DataTable GetAllForeignKeys()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select table_name as FK_Table, column_name as FK_Column,");
            sql.AppendLine("referenced_table_name as PK_Table, referenced_column_name as PK_Column");
            sql.AppendLine("from     information_schema.key_column_usage");
            // Only key columns that reference another table are kept, so the result lists foreign
            // keys and leaves out plain primary or unique keys.
            sql.AppendLine(" where referenced_table_name is not null");
            sql.AppendLine(" AND TABLE_SCHEMA = '" + _DBName + "'");
            sql.AppendLine("ORDER BY FK_Table");

            return GetTable("FKs", sql.ToString());
        }








        /// <summary>
        /// Runs on a connection the caller supplies and leaves it open; the caller must close it.
        /// </summary>
        public DataTable GetTable(MySqlConnection conn,string TblName,string SQLText)
        {
            DataTable tbl = new DataTable();

            MySqlDataAdapter da = new MySqlDataAdapter(SQLText, conn);
            da.Fill(tbl);
            tbl.TableName = TblName;
            return tbl;
        }

        /// <summary>
        /// Opens a private connection for one query. The finally block closes, unpools and disposes
        /// it even when Fill throws, and the exception then reaches the caller.
        /// </summary>
        public DataTable GetTable(string TblName, string SQLText)
        {
            MySqlConnection conn = new MySqlConnection(_ConnectionString);
            conn.Open();
            DataTable tbl = new DataTable();

            try
            {
                MySqlDataAdapter da = new MySqlDataAdapter(SQLText, conn);
                da.Fill(tbl);
                tbl.TableName = TblName;
            }
            finally
            {
                conn.Close();
                MySqlConnection.ClearPool(conn);
                conn.Dispose();
            }

            return tbl;
        }





        public DataTable GetAllDataFromTable(string TableName)
        {
            // TableName is used both as the SQL table name and as the DataTable name.
            return GetTable(TableName, "SELECT * FROM " + TableName);
        }

        public DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            try
            {
                // WhereValue is placed in the SQL as it is, so a string value must arrive already
                // quoted and escaped, as GetCONFIGURATIONValue does.
                string sqlstr = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
                DataTable tbl = GetTable(TblName, sqlstr);
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    // Only the first matching row is returned; any other rows are ignored.
                    return tbl.Rows[0];
                }
                return null;
            }
            catch (Exception)
            {

                // Any failure, such as a missing table or bad SQL, is turned into null, the same
                // result as no match.
                return null;
            }
        }







        #region Transaction Handling
        public void StartTransaction()
        {
            // Reopens the shared connection if it was closed, for example by CloseConnection,
            // before the transaction starts on it.
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
            trans = _connection.BeginTransaction();
        }

        /// <summary>
        /// Must follow StartTransaction; the finally block clears trans whether the commit works or
        /// fails.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                try
                {
                    trans.Commit();


                }
                catch (Exception e)
                {
                    // Attempt to roll back the transaction. 
                    try
                    {
                        // When the commit fails, a rollback is tried first. If the rollback also
                        // fails, its message is thrown and the commit error is lost.
                        RollbackTransaction();
                    }
                    catch (Exception ex)
                    {

                        throw new ApplicationException(ex.Message);

                    }
                    // Throws the caught exception.

                    throw new ApplicationException("Commit Exception Type: " + e.GetType() +
                        Environment.NewLine +
                        " Message: " + e.Message);


                }
            }
            finally
            {
                trans = null;
            }

        }

        /// <summary>
        /// RollbackTransaction also clears trans in its own finally, so after a failed commit the
        /// state is reset twice with no harm.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                try
                {

                    trans.Rollback();

                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Rollback Exception Type: " + ex.GetType() +
                        Environment.NewLine +
                        " Message: " + ex.Message);

                }
            }
            finally
            {
                trans = null;
            }


        }
        #endregion


        #region Executing Queries
        /// <summary>
        /// Execute a query with or without using a transaction
        /// </summary>
        /// <param name="SQLText"></param>
        /// <param name="UseTransaction"></param>
        /// <returns>the number of affected rows</returns>
        public int ExecuteQuery(object connection,string SQLText, bool UseTransaction)
        {
            // The command runs on the given connection. The shared transaction is attached only if
            // UseTransaction is true and a transaction is open; otherwise the statement commits by
            // itself.
            MySqlConnection conn = connection as MySqlConnection;
            MySqlCommand comm = conn.CreateCommand();
            if ((UseTransaction) && (trans != null))
                comm.Transaction = trans;

            comm.CommandText = SQLText;
            return comm.ExecuteNonQuery();


        }

        /// <summary>
        /// With an open transaction and UseTransaction true, the statement runs on the
        /// transaction's connection and that connection stays open. Otherwise a temporary
        /// connection is opened and closed in finally. The count of affected rows is not returned.
        /// </summary>
        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {

            MySqlConnection conn = null;
            if ((UseTransaction) && (trans != null))
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new MySqlConnection(_ConnectionString);
                conn.Open();
            }



            try
            {
                ExecuteQuery(conn, SQLText, UseTransaction);
            }
            finally
            {
                // This repeats the choice made above, so only a connection opened here is closed;
                // the transaction's connection is never closed by this method.
                if ((!UseTransaction) || (trans == null))
                {
                    conn.Close();
                    MySqlConnection.ClearPool(conn);
                    conn.Dispose();

                }
            }
            return;

        }

        /// <summary>
        /// Execute a Scalar SQL Query 
        /// </summary>
        /// <param name="SQLText"></param>
        /// <returns></returns>
        public object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            MySqlCommand comm;
            MySqlConnection conn;

            if ((UseTransaction) && (trans != null))
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new MySqlConnection(_ConnectionString);
                conn.Open();
            }

            object RetVal;
            try
            {
                comm = conn.CreateCommand();

                if ((UseTransaction) && (trans != null))
                    comm.Transaction = trans;

                comm.CommandText = SQLText;
                RetVal = comm.ExecuteScalar();
            }
            finally
            {
                if ((!UseTransaction) || (trans == null))
                {
                    conn.Close();
                    MySqlConnection.ClearPool(conn);
                    conn.Dispose();
                }
            }
            return RetVal;
        }
        #endregion
        #region Inserting
        /// <summary>
        /// Inserts a dataRow into the specified database table,
        /// handling the identity insert, quoted & unquoted fields automatically.
        /// 
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="HasIdentity"></param>
        /// <param name="columns"></param>
        /// <param name="values"></param>
        /// <param name="SQLStr"></param>
        /// <returns></returns>
        public object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns,
            List<string> values, ref string SQLStr)
        {

            // Stays -1 when the table has no identity, so -1 is what the caller gets back in that
            // case.
            object newID = -1;
            TableColumn tableField = null;
            StringBuilder SQLColumns = new StringBuilder();
            StringBuilder SQLValues = new StringBuilder();





            // j counts the columns written so far; starting at 1 means the comma goes before each
            // column except the first.
            int j = 1;
            for (int i = 0; i < columns.Count; i++)
            {
                tableField = columns[i];
                string FieldValue = values[i];

                // Identity columns are always left out so the server assigns them. An empty value,
                // or a value of '', is also left out for any type whose name does not contain
                // char, so such columns take their defaults.
                if ((tableField.IsIdentity) || ((FieldValue == "" || FieldValue == "''") && (!tableField.ColumnType.Contains("char"))))
                    continue;

                if (j > 1)
                {
                    SQLColumns.AppendLine(",");
                    SQLValues.AppendLine(",");
                }

                SQLColumns.Append("`" + tableField.ColumnName + "`");
                if(tableField.ColumnType.Contains("binary"))
                {
                    // MySQL converts to BINARY with no length: a binary(n) column pads the bytes
                    // itself, and a varbinary column keeps them as they are.
                    // check if it is base64
                    try
                    {
                        // A value that decodes as base64 becomes a hex literal. For example, AQI=
                        // decodes to the bytes 01 02 and gives CONVERT(X'0102', BINARY).
                        byte[] b = Convert.FromBase64String(FieldValue);
                        FieldValue = "CONVERT(X'" + BitConverter.ToString(b).Replace("-", "") + "', BINARY)";
                    }
                    catch (Exception)
                    {
                        // Text that is not valid base64 is escaped, quoted and converted as it
                        // stands.
                        FieldValue = "CONVERT('" + EscapeValue(FieldValue) + "', BINARY)";
                    }
                }
                // Non-binary values are appended verbatim, so they must already be valid SQL
                // literals, with quotes where the type needs them.
                SQLValues.Append(FieldValue);
                j++;


            }
            string SQLText = "INSERT INTO " + TableName + " (" + SQLColumns.ToString() + ") \r\nVALUES\r\n (" + SQLValues.ToString() + ");";

            // SQLStr gets the INSERT text only, before the LAST_INSERT_ID query is added.
            SQLStr = SQLText;

            if (HasIdentity)
            {
                // LAST_INSERT_ID is kept for each connection, so it is read in the same batch and
                // on the same connection as the INSERT. The INSERT yields no result set, so the
                // scalar read returns the new id.
                SQLText = SQLText + "\r\nSELECT LAST_INSERT_ID(); "; // Get The New One
                newID = ExecuteScalar(SQLText, true);
            }
            else
            {
                ExecuteQuery(SQLText, true);
            }
            return newID;
        }
        #endregion
       

        #region Time and Date Handling
        public String BuildDateToSQL(DateTime dt)
        {
            // Only the date part is kept, without quotes; the time of day is dropped.
            String retS = dt.ToString("yyyy-MM-dd");

            return retS;
        }


        public String BuildDateToSQLFromValues(String pDay, String pMonth,
            String pYear, String pHour, String pMinute, String pSecond)
        {
            // The parts are joined in day/month/year order with a 24-hour time, which matches the
            // %d/%m/%Y and %H pattern passed to STR_TO_DATE.
            string datePart = pDay + "/" + pMonth + "/" + pYear + " " + pHour + ":" + pMinute;
            if (pSecond != "")
            {
                datePart = datePart + ":" + pSecond;
            }

            return "STR_TO_DATE('" + EscapeValue(datePart) + "', '%d/%m/%Y %H:%i:%s')";
            
        }






        #endregion

        #region Write methods for various operations
        public string GetCONFIGURATIONValue(string ConfigKey, bool CheckForNotExist)
        {
            try
            {
                // Key is a reserved word in MySQL, so the column is backquoted; the key value is
                // escaped and quoted here because GetOneDataRow inserts it as it is.
                DataRow dr = GetOneDataRow("CONFIGURATION", "`Key`", "'" + EscapeValue(ConfigKey) + "'");
                if ((dr != null) && (dr["Value"] != null))
                {
                    // A SQL NULL comes back as DBNull, which passes the null check and becomes an
                    // empty string.
                    return dr["Value"].ToString();
                }
                if (CheckForNotExist)
                {
                    // The marker text lets callers tell a missing key apart from a key whose value
                    // is empty.
                    return "***NotExists***";
                }
                else
                {
                    return "";
                }



            }
            catch (Exception)
            {
                // Errors such as a missing CONFIGURATION table give the same result as a missing
                // key.
                if (CheckForNotExist)
                {
                    return "***NotExists***";
                }
                else
                {
                    return "";
                }

            }
        }

        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue)
        {
            // An unknown key updates no rows and raises no error, because the affected count is
            // discarded.
            ExecuteQuery("UPDATE CONFIGURATION set `Value`='" + EscapeValue(ConfigValue) + "' WHERE `Key`='" + EscapeValue(ConfigKey) + "'", false);
        }

        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue, string ConfDesc)
        {
            ExecuteQuery("UPDATE CONFIGURATION set `Value`='" + EscapeValue(ConfigValue) + "', `Description` = '" + EscapeValue(ConfDesc) + "' WHERE `Key`='" + EscapeValue(ConfigKey) + "'", false);
        }

        public void DeleteConfigurationKey(string ConfigKey)
        {
            ExecuteQuery("DELETE FROM CONFIGURATION WHERE `Key`='" + EscapeValue(ConfigKey) + "'", false);
        }
        public void UpdateCONFIGURATIONValue(object Connection, string ConfigKey, string ConfigValue)
        {
            MySqlConnection c = Connection as MySqlConnection;

            // Runs on the caller's connection and not in the shared transaction, because
            // UseTransaction is false.
            ExecuteQuery(c, "UPDATE CONFIGURATION set `Value`='" + EscapeValue(ConfigValue) + "' WHERE `Key`='" + EscapeValue(ConfigKey) + "'", false);
        }
        public void InsertCONFIGURATIONValue(string ConfigKey, string ConfigValue, string Description)
        {
            ExecuteQuery("INSERT INTO CONFIGURATION (`Key`,`Value`,`Description`) VALUES ('" + EscapeValue(ConfigKey) + "','" + EscapeValue(ConfigValue) + "','" + EscapeValue(Description) + "')", false);
        }
        #endregion

        #region Read methods for Mapping
        public DataTable GetDICOMFilesForMapping(object Connection, string TableName, string IdField, string StateField, string RelPathField,
            int LastID, int NewState, int PacketSize)
        {
            MySqlConnection c = Connection as MySqlConnection;

            // Reads a batch of files by id. It takes rows with an id above LastID and the given
            // state, in id order, up to PacketSize of them. For example, LastID 0 and PacketSize
            // 100 return the first 100; the caller then passes the last id it received to get the
            // next batch.
            return GetTable(c, TableName, "SELECT * FROM " + TableName + " WHERE (`" + IdField + "`> " + LastID.ToString()
                + ") AND (`" + StateField + "` = " + NewState.ToString() + ") ORDER BY `" + IdField + "` LIMIT " + PacketSize.ToString());
        }

        public void UpdateDICOMFileAfterMapping(object Connection, string TableName, string IdField, string StateField,
            int FileID, int NewState)
        {
            MySqlConnection c = Connection as MySqlConnection;

            // Moves one file to NewState on the caller's connection, usually after
            // GetDICOMFilesForMapping returned it.
            ExecuteQuery(c, "UPDATE " + TableName + " set `" + StateField + "`=" + NewState.ToString() +
                " WHERE `" + IdField + "`=" + FileID, false);


        }

        #endregion




        #region Read Write File-Queue


        /// <summary>
        /// LIMIT 0 returns the column layout with no rows. Nothing here catches errors, so a
        /// missing table shows up as an exception from Fill.
        /// </summary>
        public DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            conn.Open();
            DataTable tbl = new DataTable();

            try
            {
                MySqlDataAdapter da = new MySqlDataAdapter("SELECT * FROM " + TableName + " LIMIT 0", conn);
                da.Fill(tbl);
                tbl.TableName = TableName;
            }
            finally
            {
                conn.Close();
                MySqlConnection.ClearPool(conn);
                conn.Dispose();
            }

            return tbl;
        }


        public DataTable GetMessagesQueue(string QueueTableName,int MaximumRetries,int RetryFrequency)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM " + QueueTableName);
            sql.AppendLine("WHERE (que_status = " + ((int)QueueStatus.Initial).ToString() + ") OR (que_status = "
                + ((int)QueueStatus.ErrorRetry).ToString() + ") AND ");
            sql.AppendLine("(que_retry_count < " + MaximumRetries + ") AND ");
            // Compares que_update_date with NOW() minus RetryFrequency seconds. For example, with
            // 60 only rows last updated more than a minute ago pass this test.
            sql.AppendLine("(que_update_date < INTERVAL -" + RetryFrequency.ToString() + " SECOND + NOW()) ");
            sql.AppendLine("ORDER BY que_id");
            return GetTable(QueueTableName,sql.ToString());
        }


        public void UpdateQueueRow(string QueueTableName,QueueRow rowToUpdate)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("UPDATE " + QueueTableName + " SET ");
          // Setting the update time to NOW() restarts the RetryFrequency wait that
          // GetMessagesQueue applies.
          sb.AppendLine( "que_update_date = NOW(), ");
            sb.AppendLine("que_status = " + ((int)rowToUpdate.Status).ToString() + ", ");
            sb.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            // Single quotes are removed from the message before escaping, so the stored text never
            // contains them.
            sb.AppendLine("que_last_error_message = '" + EscapeValue(rowToUpdate.Last_error_message.Replace("'","")) + "', ");
            
            sb.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sb.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());

            ExecuteQuery(sb.ToString(),false);

        }

        public void InsertQueueRow(string QueueTableName,QueueRow row,
            string RemoteApplicationName,string RemoteApplicationFacility)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("INSERT INTO " + QueueTableName);
            sb.AppendLine(" (que_status");
            sb.AppendLine(",que_creation_date");
            sb.AppendLine(",que_event_type");
            sb.AppendLine(",que_start_table");
            sb.AppendLine(",que_start_field");
            sb.AppendLine(",que_start_value");
            sb.AppendLine(",que_update_date");
            sb.AppendLine(",que_data_type");
            sb.AppendLine(",que_retry_count");
            sb.AppendLine(",que_last_error_code");
            sb.AppendLine(",que_last_error_message");
            sb.AppendLine(",que_app_name");
            sb.AppendLine(",que_app_facility)");
            sb.AppendLine("VALUES (");
            // The values follow the column list above in the same order; Start_value, Retry_count
            // and Last_error_code go in as unquoted numbers.
            sb.AppendLine(((int)row.Status).ToString() + ", ");
            sb.AppendLine("NOW(), ");
            sb.AppendLine("'" + EscapeValue(row.Event_type) + "', ");
            sb.AppendLine("'" + EscapeValue(row.Start_table) + "', ");
            sb.AppendLine("'" + EscapeValue(row.Start_field) + "', ");
            sb.AppendLine(row.Start_value.ToString() + ", ");
            sb.AppendLine("NOW(), ");
            sb.AppendLine("'" + EscapeValue(row.Data_type) + "', ");
            sb.AppendLine(row.Retry_count.ToString() + ", ");
            sb.AppendLine(row.Last_error_code.ToString() + ", ");
            sb.AppendLine("'" + EscapeValue(row.Last_error_message) + "', ");
            sb.AppendLine("'" + EscapeValue(RemoteApplicationName) + "', ");
            sb.AppendLine("'" + EscapeValue(RemoteApplicationFacility) + "'");
            sb.AppendLine(")");

            ExecuteQuery(sb.ToString(),false);
        }

        /// <summary>
        /// Builds the queue table layout that the queue read, update and insert methods, and the
        /// generated triggers, expect. With AddDrop true, any existing table with that name is
        /// dropped first.
        /// </summary>
        public static String GetRepairQueueTableText(string QueueTableName,bool AddDrop)
        {
            StringBuilder sb = new StringBuilder();
            if (AddDrop)
            {
                sb.AppendLine("DROP TABLE IF EXISTS " + QueueTableName + ";");
            }
            sb.AppendLine( "CREATE TABLE " + QueueTableName + "(");
            sb.AppendLine("que_id   int    NOT NULL AUTO_INCREMENT,");
            sb.AppendLine("que_status   int  NOT NULL,");
            sb.AppendLine("que_creation_date datetime  NULL DEFAULT NOW(),");
            sb.AppendLine("que_event_type char(10) NULL,");
            sb.AppendLine("que_start_table varchar(100) NULL,");
            sb.AppendLine("que_start_field varchar(100) NULL,");
            sb.AppendLine("que_start_value int(11) NULL,");
            sb.AppendLine("que_update_date datetime NULL,");
            sb.AppendLine("que_data_type char(10) NULL,");
            sb.AppendLine("que_retry_count int DEFAULT  0,");
            sb.AppendLine("que_last_error_code  int DEFAULT NULL,");
            sb.AppendLine("que_last_error_message varchar(400) DEFAULT NULL,");
            sb.AppendLine("que_app_name varchar(100) DEFAULT NULL,");
            sb.AppendLine("que_app_facility varchar(100) DEFAULT NULL,");
            sb.AppendLine("PRIMARY KEY (que_id));");
            return sb.ToString();
        }

        public void RepairQueueTable(string ConnectionString,string QueueTableName)
        {
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            conn.Open();
            try
            {
                MySqlCommand cmd = conn.CreateCommand();
                // Runs with AddDrop true, so any existing queue table and its rows are dropped and
                // an empty table is created. The DROP and the CREATE are sent as one batch.
                cmd.CommandText = GetRepairQueueTableText(QueueTableName,true);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
                MySqlConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        #endregion






        #region DICOM Applications

        public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group)
        {
            // The text None means no profile, so dcm_profile is left out of the INSERT and the
            // column takes its default.
            if (TS_group != "None")
            {
                ExecuteQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port,dcm_profile) VALUES ('" + EscapeValue(alias) + "','" + EscapeValue(ae_title) + "','" + EscapeValue(host) + "','" + EscapeValue(port) + "','" + EscapeValue(TS_group) + "')", false);
            }
            else
            {
                ExecuteQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port) VALUES ('" + EscapeValue(alias) + "','" + EscapeValue(ae_title) + "','" + EscapeValue(host) + "','" + EscapeValue(port) + "')", false);
            }
        }

        public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title,string host, string port, string TS_group)
        {
            ExecuteQuery("UPDATE DICOM_APPLICATIONS SET alias = '" + EscapeValue(alias) + "',ae_title = '" + EscapeValue(ae_title) +
                "',host = '" + EscapeValue(host) + "',port = '" + EscapeValue(port) + "' WHERE id=" + ApplicationId.ToString()
                , false);
        }
        #endregion
        #region Triggers
        public void DropTrigger(string triggerName)
        {
            ExecuteQuery("DROP TRIGGER IF EXISTS " + triggerName, false);

        }

        public String GetDropTriggerText(string TriggerName)
        {
            return "DROP TRIGGER IF EXISTS " + TriggerName + ";\r\n";
        }

        public String GetCreateTriggerText(string TriggerName,string EventType,string TableName,
            string FieldName,
            string MessTypeField)
        {
            StringBuilder sb = new StringBuilder();

            // The trigger fires after each insert on TableName and adds a row to HL7_QUEUE that
            // points back to the new row through FieldName.
            sb.AppendLine("CREATE TRIGGER " + TriggerName);
            sb.AppendLine("AFTER INSERT ");
            sb.AppendLine("ON " + TableName);
            sb.AppendLine("FOR EACH ROW ");
            sb.AppendLine("BEGIN ");
            if(MessTypeField!="")
            {
                // If MessTypeField is given, the queue row is written only when that column equals
                // EventType; the text compared here keeps any ^ characters.
                sb.AppendLine("IF NEW." + MessTypeField + " = '" + EscapeValue(EventType) + "' THEN");
            }
            sb.AppendLine("INSERT INTO HL7_QUEUE");
            sb.AppendLine("(que_status");
            sb.AppendLine(",que_creation_date");
            sb.AppendLine(",que_event_type");
            sb.AppendLine(",que_start_table");
            sb.AppendLine(",que_start_field");
            sb.AppendLine(",que_start_value");
            sb.AppendLine(",que_update_date");
            sb.AppendLine(",que_data_type");
            sb.AppendLine(",que_retry_count");
            sb.AppendLine(",que_last_error_code");
            sb.AppendLine(",que_last_error_message");
            sb.AppendLine(",que_app_name");
            sb.AppendLine(",que_app_facility)");
            sb.AppendLine("VALUES");
            // The status is the fixed value 2, and the retry count and error fields start at zero
            // or empty.
            sb.AppendLine("(2");
            sb.AppendLine(",NOW()");
            // The ^ characters are removed from the stored event type, so A^B is stored as AB.
            sb.AppendLine(",'" + EscapeValue(EventType.Replace("^","")) + "'");
            sb.AppendLine(",'" + EscapeValue(TableName) + "'");
            sb.AppendLine(",'" + EscapeValue(FieldName) + "'");
            // FieldName is inserted without quotes, so the new row's value of that column becomes
            // que_start_value.
            sb.AppendLine(",NEW." + FieldName + "");
            sb.AppendLine(",NOW()");
            sb.AppendLine(",'0'");
            sb.AppendLine(",0");
            sb.AppendLine(",0");
            sb.AppendLine(",''");
            sb.AppendLine(",''");
            sb.AppendLine(",'');");
            if (MessTypeField != "")
            {
                sb.AppendLine("END IF; ");
            }
            sb.AppendLine("END; ");
            return sb.ToString();

        }
        #endregion


        #region Miscelaneous

        private static string EscapeValue(string value)
        {
            // A null passes through as null; in the string joins above it then adds nothing, so a
            // null value becomes ''.
            if (value == null)
                return null;
            return MySqlHelper.EscapeString(value);
        }

        #endregion



    }
}
