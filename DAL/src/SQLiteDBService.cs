/*
 * Gives an IDBService backed by SQLite through System.Data.SQLite, covering schema listing, ad-hoc
 * SQL, CONFIGURATION key/value rows, a message queue table with triggers that fill it, and DICOM
 * application and file records. Two connection modes coexist: a shared connection opened by the
 * constructor serves schema reads, GetTable and transactions, while most write helpers open a
 * private connection from the stored connection string and close it, clearing its pool, when done.
 * StartTransaction stores a transaction that ExecuteQuery and ExecuteScalar reuse when called with
 * UseTransaction true, until CommitTransaction or RollbackTransaction clears it. SQL is built by
 * concatenation: text values go through EscapeText, while table, field and trigger names are
 * inserted exactly as given.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;

#endregion

namespace DAL
{
    /// <summary>
    /// Every method that reads the shared connection (schema lists, the GetTable overload without a
    /// connection, StartTransaction) needs the database file to have existed when the instance was
    /// built; otherwise that field is still null when they use it.
    /// </summary>
    public class SQLiteDBService : IDBService
    {
        /// <summary>
        /// Kept verbatim so each per-call helper can open a fresh connection to the same database.
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// Holds the second token of the connection string as split by the constructor, not a value
        /// parsed by SQLiteConnectionStringBuilder.
        /// </summary>
        private string _DBName;
        /// <summary>
        /// Shared connection, opened once in the constructor and closed only by CloseConnection;
        /// StartTransaction reopens it if it has been closed.
        /// </summary>
        private SQLiteConnection _connection;

        public string DataBaseName
        {
            get { return _DBName; }
        }

        /// <summary>
        /// Non-null only between StartTransaction and CommitTransaction or RollbackTransaction;
        /// while set, the UseTransaction overloads run on its connection instead of opening their
        /// own.
        /// </summary>
        private SQLiteTransaction trans = null;

        public SQLiteDBService(string ConnectionString)
        {
            _ConnectionString = "";
            _DBName = "";

            // Splitting on both '=' and ';' puts the first value at index 1, e.g. "Data
            // Source=app.db;Version=3" gives ["Data Source", "app.db", "Version", "3"], so sDBName
            // is "app.db"; a string with neither delimiter throws IndexOutOfRangeException here.
            char[] delimiters = new[] { '=', ';' };
            string[] sSplit = ConnectionString.Split(delimiters);
            string sDBName = sSplit[1];

            // No connection is opened for a file that is not there yet, so _connection stays null
            // until a new instance is built.
            if (File.Exists(sDBName))
            {
                _connection = new SQLiteConnection(ConnectionString);
                _connection.Open();
            }

            _DBName = sDBName;
            _ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null becomes an empty string instead of throwing.
        /// </summary>
        private static string EscapeText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a new open connection on each call; the caller owns it and passes it to the
        /// overloads that take a connection, then to CloseGenericConnection.
        /// </summary>
        public object GetGenericConnection()
        {
            var conn = new SQLiteConnection(_ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Closes without clearing the pool, unlike the helpers that open their own connections.
        /// </summary>
        public void CloseGenericConnection(object Connection)
        {
            var conn = Connection as SQLiteConnection;
            conn.Close();
        }

        public DataTable GetTriggersList()
        {
            return _connection.GetSchema("Triggers");
        }

        /// <summary>
        /// Merges tables and views into one single-column "Name" table, tables first, leaving out
        /// rows whose TABLE_TYPE is SYSTEM_TABLE.
        /// </summary>
        public DataTable GetTablesList()
        {
            DataTable allTables = _connection.GetSchema("Tables");
            DataTable views = _connection.GetSchema("Views");

            var dt = new DataTable("Tables");
            dt.Columns.Add(new DataColumn("Name"));

            if (allTables != null && allTables.Rows.Count > 0)
            {
                foreach (DataRow dr in allTables.Rows)
                {
                    if (dr["TABLE_TYPE"].ToString() != "SYSTEM_TABLE")
                    {
                        DataRow ndr = dt.NewRow();
                        ndr["Name"] = dr["TABLE_NAME"].ToString();
                        dt.Rows.Add(ndr);
                    }
                }
            }

            if (views != null && views.Rows.Count > 0)
            {
                foreach (DataRow dr in views.Rows)
                {
                    DataRow ndr = dt.NewRow();
                    ndr["Name"] = dr["TABLE_NAME"].ToString();
                    dt.Rows.Add(ndr);
                }
            }

            // AcceptChanges leaves every added row Unchanged, so the result reports no pending
            // edits.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Projects the provider's "Columns" schema onto five columns; nullability and maximum
        /// length are copied as the provider returns them into bool and int typed columns.
        /// </summary>
        public DataTable GetColumnsList()
        {
            DataTable allColumns = _connection.GetSchema("Columns");
            var dt = new DataTable("Columns");
            dt.Columns.Add(new DataColumn("COLUMN_NAME"));
            dt.Columns.Add(new DataColumn("TABLE_NAME"));
            dt.Columns.Add(new DataColumn("DATA_TYPE"));
            dt.Columns.Add(new DataColumn("IS_NULLABLE", typeof(bool)));
            dt.Columns.Add(new DataColumn("CHARACTER_MAXIMUM_LENGTH", typeof(int)));

            if (allColumns != null && allColumns.Rows.Count > 0)
            {
                foreach (DataRow dr in allColumns.Rows)
                {
                    DataRow ndr = dt.NewRow();
                    ndr["COLUMN_NAME"] = dr["COLUMN_NAME"].ToString();
                    ndr["TABLE_NAME"] = dr["TABLE_NAME"].ToString();
                    ndr["DATA_TYPE"] = dr["DATA_TYPE"].ToString();
                    ndr["IS_NULLABLE"] = dr["IS_NULLABLE"];
                    ndr["CHARACTER_MAXIMUM_LENGTH"] = dr["CHARACTER_MAXIMUM_LENGTH"];

                    dt.Rows.Add(ndr);
                }
            }

            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Reads the shared connection's "Columns" schema and keeps only the columns flagged
        /// AUTOINCREMENT, one row per table and column pair.
        /// </summary>
        public DataTable GetIdentitiesList(DataTable AllTables)
        {
            DataTable allColumns = _connection.GetSchema("Columns");
            var dt = new DataTable("Identities");
            dt.Columns.Add(new DataColumn("TableName"));
            dt.Columns.Add(new DataColumn("IdentityName"));

            if (allColumns != null && allColumns.Rows.Count > 0)
            {
                foreach (DataRow dr in allColumns.Rows)
                {
                    if (Convert.ToBoolean(dr["AUTOINCREMENT"]))
                    {
                        DataRow ndr = dt.NewRow();
                        ndr["IdentityName"] = dr["COLUMN_NAME"].ToString();
                        ndr["TableName"] = dr["TABLE_NAME"].ToString();

                        dt.Rows.Add(ndr);
                    }
                }
            }

            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Each foreign key column pair becomes one row; FK_id carries the provider's key id, so a
        /// multi-column key gives several rows with the same FK_id.
        /// </summary>
        public DataTable GetAllForeignKeys()
        {
            DataTable allKeys = _connection.GetSchema("ForeignKeys");

            var dt = new DataTable("FKs");
            dt.Columns.Add(new DataColumn("FK_id"));
            dt.Columns.Add(new DataColumn("FK_Table"));
            dt.Columns.Add(new DataColumn("FK_Column"));
            dt.Columns.Add(new DataColumn("PK_Table"));
            dt.Columns.Add(new DataColumn("PK_Column"));

            if (allKeys != null && allKeys.Rows.Count > 0)
            {
                foreach (DataRow dr in allKeys.Rows)
                {
                    DataRow ndr = dt.NewRow();
                    ndr["FK_id"] = dr["FKEY_ID"];
                    ndr["FK_Table"] = dr["TABLE_NAME"].ToString();
                    ndr["FK_Column"] = dr["FKEY_FROM_COLUMN"].ToString();
                    ndr["PK_Table"] = dr["FKEY_TO_TABLE"].ToString();
                    ndr["PK_Column"] = dr["FKEY_TO_COLUMN"].ToString();

                    dt.Rows.Add(ndr);
                }
            }

            dt.AcceptChanges();
            return dt;
        }

        /**
  * Close database connection
  * 
  */

        public void CloseConnection()
        {
            // Safe to call when the constructor opened nothing; ClearPool also releases the pooled
            // handle to the file.
            if (_connection != null)
            {
                _connection.Close();
                SQLiteConnection.ClearPool(_connection);
            }
        }

        public void StartTransaction()
        {
            // Reopens the shared connection if CloseConnection was called earlier, so a
            // transaction can still start.
            if (_connection.State != ConnectionState.Open)
                _connection.Open();

            // From here on, ExecuteQuery and ExecuteScalar with UseTransaction true run on this
            // transaction's connection and leave it open.
            trans = _connection.BeginTransaction();
        }

        public void RollbackTransaction()
        {
            try
            {
                try
                {
                    // Without a prior StartTransaction trans is null, and the resulting
                    // NullReferenceException is wrapped like any other rollback error.
                    trans.Rollback();
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Rollback Exception Type: " + ex.GetType() +
                                                   Environment.NewLine + " Message: " + ex.Message);
                }
            }
            finally
            {
                // Cleared even when rollback fails, so later calls go back to opening their own
                // connections.
                trans = null;
            }
        }

        public void CommitTransaction()
        {
            try
            {
                try
                {
                    trans.Commit();

                }
                catch (Exception ex)
                {
                    // A failed commit is rolled back first; if that rollback also throws, only the
                    // rollback message reaches the caller and the commit error is dropped.
                    try
                    {
                        RollbackTransaction();
                    }
                    catch (Exception exRoll)
                    {
                        throw new ApplicationException(exRoll.Message);
                    }

                    throw new ApplicationException("Commit Exception Type: " + ex.GetType() + Environment.NewLine + " Message: " + ex.Message);
                }
            }
            finally
            {
                // The outer finally runs after the rollback's own finally, so trans is null
                // whether the commit succeeded or not.
                trans = null;
            }
        }

        /**
  * Execute SQL String Without Data Return
  * 
  */

        public void ExecuteQuery(string SQLText, bool UseTransaction)
        {
            SQLiteConnection conn;

            // UseTransaction true with no active transaction falls back to a private connection,
            // so the statement commits on its own.
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new SQLiteConnection(_ConnectionString);
                conn.Open();
            }

            try
            {
                ExecuteQuery(conn, SQLText, UseTransaction);
            }
            finally
            {
                // Checks the same condition as the open branch, so only a connection opened here
                // is closed and disposed; the transaction's connection stays open for the next
                // statement.
                if (!UseTransaction || trans == null)
                {
                    conn.Close();
                    SQLiteConnection.ClearPool(conn);
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Same connection rules as ExecuteQuery; returns the first column of the first row, which
        /// InsertRow uses to read last_insert_rowid().
        /// </summary>
        public object ExecuteScalar(string SQLText, bool UseTransaction)
        {
            SQLiteConnection conn;
            if (UseTransaction && trans != null)
            {
                conn = trans.Connection;
            }
            else
            {
                conn = new SQLiteConnection(_ConnectionString);
                conn.Open();
            }

            object result;
            try
            {
                SQLiteCommand command = conn.CreateCommand();
                if (UseTransaction && trans != null)
                    command.Transaction = trans;
                command.CommandText = SQLText;

                // The result is read inside try, so it is captured before the private connection
                // is disposed in finally.
                result = command.ExecuteScalar();
            }
            finally
            {
                if (!UseTransaction || trans == null)
                {
                    conn.Close();
                    SQLiteConnection.ClearPool(conn);
                    conn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs on a caller-owned connection and never closes it; returns the affected row count,
        /// and joins the stored transaction only if UseTransaction is true and one is active.
        /// </summary>
        public int ExecuteQuery(object connection, string SQLText, bool UseTransaction)
        {
            var conn = connection as SQLiteConnection;
            SQLiteCommand command = conn.CreateCommand();
            if (UseTransaction && trans != null)
                command.Transaction = trans;
            command.CommandText = SQLText;
            return command.ExecuteNonQuery();
        }

        /**
  * Execute SQL String With One Parameter, Without Data Return
  * 
  */

        private void ExecuteQuery(string SQLText, SQLiteParameter Parameter)
        {
            var conn = new SQLiteConnection(_ConnectionString);
            conn.Open();

            try
            {
                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = SQLText;
                command.Parameters.Add(Parameter);
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
                SQLiteConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        /// <summary>
        /// Runs on the shared connection, so a query issued while a transaction is active reads
        /// through that same connection.
        /// </summary>
        public DataTable GetTable(string TblName, string SQLText)
        {
            var SQLcmd = new SQLiteCommand(SQLText, _connection);
            var Adapter = new SQLiteDataAdapter(SQLcmd);
            var DataResTable = new DataTable();

            // With AcceptChangesDuringFill off the filled rows are Added; the loop below accepts
            // each one, so the returned rows end up Unchanged.
            Adapter.AcceptChangesDuringFill = false;

            Adapter.Fill(DataResTable);

            DataResTable.TableName = TblName;

            foreach (DataRow dr in DataResTable.Rows)
            {
                dr.AcceptChanges();
            }

            return DataResTable;
        }

        /// <summary>
        /// Uses the caller's connection and leaves it open; the adapter's default accepts the rows
        /// during Fill.
        /// </summary>
        public DataTable GetTable(SQLiteConnection conn, string TblName, string SQLText)
        {
            var DataResTable = new DataTable();
            var SQLAdapter = new SQLiteDataAdapter(SQLText, conn);
            SQLAdapter.Fill(DataResTable);
            DataResTable.TableName = TblName;
            return DataResTable;
        }

        public DataTable GetAllDataFromTable(string TableName)
        {
            return GetTable(TableName, "SELECT * FROM " + TableName);
        }

        /// <summary>
        /// WhereValue must already be an SQL literal, quoted for text, as GetCONFIGURATIONValue
        /// passes it; null means either no matching row or that the query failed, since every
        /// exception is swallowed.
        /// </summary>
        public DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            try
            {
                string selectStr = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
                DataTable dtt = GetTable(TblName, selectStr);
                if (dtt != null && dtt.Rows.Count > 0)
                {
                    return dtt.Rows[0];
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Values must already be SQL literals in the same order as columns; SQLStr receives the
        /// INSERT text without the identity query, and the return value is the new row id when
        /// HasIdentity is true, else -1.
        /// </summary>
        public object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, ref string SQLStr)
        {
            object lastID = -1;
            TableColumn column = null;
            var tableColumnsList = new StringBuilder();
            var valuesList = new StringBuilder();

            int appendLineCount = 1;

            for (int i = 0; i < columns.Count; i++)
            {
                column = columns[i];
                var val = values[i];

                // Identity columns are always left out, and so are empty values ("" or "''")
                // unless the column type contains "TEXT" or "char" (case-sensitive, so "varchar"
                // matches). E.g. id identity, name TEXT with "'Bob'", age INTEGER with "" gives
                // INSERT INTO T (name) VALUES ('Bob').
                if (column.IsIdentity || (val == "" || val == "''") && !(column.ColumnType.Contains("TEXT") || column.ColumnType.Contains("char")))
                    continue;

                // appendLineCount starts at 1, so the comma and line break go before every kept
                // column except the first.
                if (appendLineCount > 1)
                {
                    tableColumnsList.AppendLine(",");
                    valuesList.AppendLine(",");
                }

                tableColumnsList.Append(column.ColumnName);
                valuesList.Append(val);
                appendLineCount++;
            }

            string insertString = "INSERT INTO " + TableName + " (" + tableColumnsList.ToString() + ") \r\nVALUES\r\n (" + valuesList.ToString() + ")";
            SQLStr = insertString;

            if (HasIdentity)
            {
                // Both statements run in one ExecuteScalar call, so last_insert_rowid() is read on
                // the connection that did the insert, inside the active transaction if there is
                // one.
                insertString = insertString + "; \r\nSELECT last_insert_rowid(); ";
                lastID = ExecuteScalar(insertString, true);
            }
            else
            {
                ExecuteQuery(insertString, true);
            }
            return lastID;
        }

        public string BuildDateToSQL(DateTime dt)
        {
            // Returns the timestamp unquoted; callers add quotes where they need a literal.
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond)
        {
            // An empty seconds string means 0, but any other empty or non-numeric part makes
            // Convert.ToInt32 throw, and out-of-range parts make the DateTime constructor throw.
            DateTime dt1 = new DateTime(Convert.ToInt32(pYear), Convert.ToInt32(pMonth), Convert.ToInt32(pDay), Convert.ToInt32(pHour), Convert.ToInt32(pMinute), pSecond == "" ? 0 : Convert.ToInt32(pSecond));
            return "'" + dt1.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// When CheckForNotExist is true, a missing key or a failed read returns the
        /// "***NotExists***" marker, so callers can tell that apart from a stored empty value.
        /// </summary>
        public string GetCONFIGURATIONValue(string ConfigKey, bool CheckForNotExist)
        {
            try
            {
                DataRow confRow = GetOneDataRow("CONFIGURATION", "Key", "'" + EscapeText(ConfigKey) + "'");
                // A database NULL is DBNull rather than null, so it passes this check and comes
                // back as an empty string.
                if (confRow != null && confRow["Value"] != null)
                {
                    return confRow["Value"].ToString();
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
        /// Update only config value
        /// </summary>
        /// <param name="ConfigKey">conf name</param>
        /// <param name="ConfigValue">value</param>
        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue)
        {
            // A key that does not exist updates zero rows without any error, so new keys need
            // InsertCONFIGURATIONValue.
            ExecuteQuery("UPDATE CONFIGURATION set Value='" + EscapeText(ConfigValue) + "' WHERE Key='" + EscapeText(ConfigKey) + "'", false);
        }

        public void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue, string ConfDesc)
        {
            ExecuteQuery("UPDATE CONFIGURATION set Value='" + EscapeText(ConfigValue) + "', Description = '" + EscapeText(ConfDesc) + "' WHERE Key='" + EscapeText(ConfigKey) + "'", false);
        }

        public void DeleteConfigurationKey(string ConfigKey)
        {
            ExecuteQuery("DELETE FROM CONFIGURATION WHERE Key='" + EscapeText(ConfigKey) + "'", false);
        }


        /// <summary>
        /// Runs on a caller-owned connection, which is left open, and outside any transaction.
        /// </summary>
        public void UpdateCONFIGURATIONValue(object Connection, string ConfigKey, string ConfigValue)
        {
            var conn = Connection as SQLiteConnection;
            ExecuteQuery(conn, "UPDATE CONFIGURATION set Value='" + EscapeText(ConfigValue) + "' WHERE Key='" + EscapeText(ConfigKey) + "'", false);
        }

        public void InsertCONFIGURATIONValue(string ConfigKey, string ConfigValue, string Description)
        {
            ExecuteQuery("INSERT INTO CONFIGURATION (Key,Value,Description) VALUES ('" + EscapeText(ConfigKey) + "','" + EscapeText(ConfigValue) + "','" + EscapeText(Description) + "')", false);
        }

        /// <summary>
        /// LIMIT 0 fetches the column layout with no rows; if the table is missing SQLite throws,
        /// and the exception reaches the caller after the connection is cleaned up.
        /// </summary>
        public DataTable IfQueueTableExists(string ConnectionString, string TableName)
        {
            var conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            var dt = new DataTable();

            try
            {
                var oda = new SQLiteDataAdapter("SELECT * FROM " + TableName + " LIMIT 0", conn);
                oda.Fill(dt);
                dt.TableName = TableName;
            }
            finally
            {
                conn.Close();
                SQLiteConnection.ClearPool(conn);
                conn.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// Because GetRepairQueueTableText is called with AddDrop true, the existing queue table
        /// and all its rows are dropped before the empty table is created.
        /// </summary>
        public void RepairQueueTable(string ConnectionString, string QueueTableName)
        {
            var conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            try
            {
                var command = conn.CreateCommand();
                command.CommandText = GetRepairQueueTableText(QueueTableName, true);
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
                SQLiteConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the data source against the bare file name or that
        /// name joined to AppPath.
        /// </summary>
        public static bool IfBuiltInDataBase(string ConnStr, string AppPath)
        {
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder(ConnStr);

            if (
                sb.DataSource == Path.Combine(AppPath, "DicomServer.db") ||
                sb.DataSource == "DicomServer.db"
            )
                return true;
            else
                return false;
        }

        public static string GetRepairQueueTableText(string QueueTableName, bool AddDrop)
        {
            var sb = new StringBuilder();

            if (AddDrop)
            {
                // DROP TABLE IF EXISTS lets the script run whether or not the table already
                // exists.
                sb.AppendLine("DROP TABLE IF EXISTS " + QueueTableName + ";");
            }

            sb.AppendLine("CREATE TABLE " + QueueTableName + "(");

            sb.AppendLine("que_id INTEGER PRIMARY KEY AUTOINCREMENT,");
            sb.AppendLine("que_status INTEGER NOT NULL,");
            // que_creation_date defaults to local time; que_id autoincrements, so queue order
            // follows insert order.
            sb.AppendLine("que_creation_date datetime  NULL  default (datetime('now','localtime')),");
            sb.AppendLine("que_event_type char(10) NULL,");
            sb.AppendLine("que_start_table varchar(100) NULL,");
            sb.AppendLine("que_start_field varchar(100) NULL,");
            sb.AppendLine("que_start_value int(11) NULL,");
            sb.AppendLine("que_update_date datetime NULL,");
            sb.AppendLine("que_data_type char(10) NULL,");
            sb.AppendLine("que_retry_count INTEGER DEFAULT  0,");
            sb.AppendLine("que_last_error_code  int DEFAULT NULL,");
            sb.AppendLine("que_last_error_message varchar(400) DEFAULT NULL,");
            sb.AppendLine("que_app_name varchar(100) DEFAULT NULL,");
            sb.AppendLine("que_app_facility varchar(100) DEFAULT NULL);");

            return sb.ToString();
        }

        public DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT * FROM " + QueueTableName);
            sb.AppendLine("WHERE (que_status = 2) OR (que_status = 6) AND ");
            sb.AppendLine("(que_retry_count < " + MaximumRetries + ") AND ");
            // strftime('%s') turns both times into epoch seconds, so this keeps rows whose last
            // update is more than RetryFrequency seconds in the past; e.g. with 60, a row updated
            // 30 seconds ago is skipped.
            sb.AppendLine("(CAST(strftime('%s', que_update_date) AS INT) < -" + RetryFrequency.ToString() + " + CAST(strftime('%s', datetime('now','localtime')) AS INT)) ");
            // Sorting by que_id returns the matching rows oldest first.
            sb.AppendLine("ORDER BY que_id");

            return GetTable(QueueTableName, sb.ToString());
        }

        /// <summary>
        /// Stamps que_update_date with the current local time, which the RetryFrequency check in
        /// GetMessagesQueue measures from.
        /// </summary>
        public void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate)
        {
            var sb = new StringBuilder();
            sb.AppendLine("UPDATE " + QueueTableName + " SET ");
            sb.AppendLine("que_update_date = datetime('now','localtime'), ");
            sb.AppendLine("que_status = " + (int)rowToUpdate.Status + ", ");
            sb.AppendLine("que_last_error_code = " + rowToUpdate.Last_error_code.ToString() + ", ");
            // Single quotes are removed from the error message instead of doubled, so the stored
            // text differs from the original wherever it had quotes.
            sb.AppendLine("que_last_error_message = '" + rowToUpdate.Last_error_message.Replace("'", "") + "', ");
            sb.AppendLine("que_retry_count = " + rowToUpdate.Retry_count.ToString());
            sb.AppendLine(" WHERE que_id = " + rowToUpdate.Id.ToString());

            ExecuteQuery(sb.ToString(), false);
        }

        /// <summary>
        /// Creation and update dates are both set to the current local time; numeric fields are
        /// written without quotes and text fields through EscapeText.
        /// </summary>
        public void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility)
        {
            var sb = new StringBuilder();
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
            sb.AppendLine((int)row.Status + ", ");
            sb.AppendLine("datetime('now','localtime'), ");
            sb.AppendLine("'" + EscapeText(row.Event_type) + "', ");
            sb.AppendLine("'" + EscapeText(row.Start_table) + "', ");
            sb.AppendLine("'" + EscapeText(row.Start_field) + "', ");
            sb.AppendLine(row.Start_value + ", ");
            sb.AppendLine("datetime('now','localtime'), ");
            sb.AppendLine("'" + EscapeText(row.Data_type) + "', ");
            sb.AppendLine(row.Retry_count + ", ");
            sb.AppendLine(row.Last_error_code + ", ");
            sb.AppendLine("'" + EscapeText(row.Last_error_message) + "', ");
            sb.AppendLine("'" + EscapeText(RemoteApplicationName) + "', ");
            sb.AppendLine("'" + EscapeText(RemoteApplicationFacility) + "'");
            sb.AppendLine(")");

            ExecuteQuery(sb.ToString(), false);
        }

        public void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group)
        {
            // Only "None" leaves out dcm_profile, so that column keeps its table default; the port
            // is passed as a bound parameter rather than concatenated.
            if (TS_group != "None")
                ExecuteQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port,dcm_profile) VALUES ('" + EscapeText(alias) + "','" + EscapeText(ae_title) + "','" + EscapeText(host) + "',@port,'" + EscapeText(TS_group) + "')", new SQLiteParameter("@port", port));
            else
                ExecuteQuery("INSERT INTO DICOM_APPLICATIONS(alias,ae_title,host,port) VALUES ('" + EscapeText(alias) + "','" + EscapeText(ae_title) + "','" + EscapeText(host) + "',@port)", new SQLiteParameter("@port", port));
        }

        public void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group)
        {
            // The profile is not changed here, so TS_group is not written to the row.
            ExecuteQuery("UPDATE DICOM_APPLICATIONS SET alias = '" + EscapeText(alias) + "',ae_title = '" + EscapeText(ae_title) + "',host = '" + EscapeText(host) + "',port = @port WHERE id=" + ApplicationId.ToString(), new SQLiteParameter("@port", port));
        }

        public void DropTrigger(string triggerName)
        {
            ExecuteQuery("DROP TRIGGER IF EXISTS " + triggerName, false);
        }

        public string GetDropTriggerText(string TriggerName)
        {
            return "DROP TRIGGER IF EXISTS " + TriggerName + ";\r\n";
        }

        /// <summary>
        /// The trigger fires after each insert on TableName and writes one row with status 2 into
        /// HL7_QUEUE, whatever queue table name other methods are given; NEW.FieldName stores the
        /// inserted row's value of that field.
        /// </summary>
        public string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField)
        {
            var sb1 = new StringBuilder();
            sb1.AppendLine("CREATE TRIGGER " + TriggerName);
            sb1.AppendLine("AFTER INSERT ");
            sb1.AppendLine("ON " + TableName);

            // With an empty MessTypeField there is no WHEN clause, so every insert on the table
            // queues a row.
            if (MessTypeField != "")
            {
                sb1.AppendLine("WHEN NEW." + MessTypeField + " = '" + EscapeText(EventType) + "' ");
            }

            sb1.AppendLine("BEGIN ");
            sb1.AppendLine("INSERT INTO HL7_QUEUE");
            sb1.AppendLine("(que_status");
            sb1.AppendLine(",que_creation_date");
            sb1.AppendLine(",que_event_type");
            sb1.AppendLine(",que_start_table");
            sb1.AppendLine(",que_start_field");
            sb1.AppendLine(",que_start_value");
            sb1.AppendLine(",que_update_date");
            sb1.AppendLine(",que_data_type");
            sb1.AppendLine(",que_retry_count");
            sb1.AppendLine(",que_last_error_code");
            sb1.AppendLine(",que_last_error_message");
            sb1.AppendLine(",que_app_name");
            sb1.AppendLine(",que_app_facility)");
            sb1.AppendLine("VALUES");
            sb1.AppendLine("(2");
            sb1.AppendLine(",datetime('now','localtime')");
            // The WHEN clause compares the event type as given, but the queued value has '^'
            // removed: "ADT^A01" is matched as 'ADT^A01' and stored as 'ADTA01'.
            sb1.AppendLine(",'" + EscapeText(EventType.Replace("^", "")) + "'");
            sb1.AppendLine(",'" + EscapeText(TableName) + "'");
            sb1.AppendLine(",'" + EscapeText(FieldName) + "'");
            sb1.AppendLine(",NEW." + FieldName);
            sb1.AppendLine(",datetime('now','localtime')");
            sb1.AppendLine(",'0'");
            sb1.AppendLine(",0");
            sb1.AppendLine(",0");
            sb1.AppendLine(",''");
            sb1.AppendLine(",''");
            sb1.AppendLine(",'');");
            sb1.AppendLine("END;");

            return sb1.ToString();
        }

        /// <summary>
        /// Reads in id order after LastID, limited to PacketSize rows: with LastID 0 and PacketSize
        /// 100 the first 100 matching ids come back, and the next call passes the largest id
        /// returned.
        /// </summary>
        public DataTable GetDICOMFilesForMapping(object connection, string TableName, string IdField, string StateField, string RelPathField, int LastID, int NewState, int PacketSize)
        {
            var conn = connection as SQLiteConnection;
            return GetTable(conn, TableName, "SELECT " + IdField + "," + StateField + "," + RelPathField + " FROM " + TableName + " WHERE ("+ IdField + "> " + LastID.ToString()+")" + " AND (" + StateField + " = " + NewState.ToString() + ") ORDER BY " + IdField + " LIMIT " + PacketSize.ToString());
        }

        /// <summary>
        /// Runs on the caller's connection outside any transaction and updates only the row whose
        /// id equals FileID.
        /// </summary>
        public void UpdateDICOMFileAfterMapping(object connection, string TableName, string IdField, string StateField, int FileID, int NewState)
        {
            var conn = connection as SQLiteConnection;
            ExecuteQuery(conn, "UPDATE " + TableName + " set " + StateField + "=" + NewState.ToString() + " WHERE " + IdField + "=" + FileID, false);
        }

    }
}
