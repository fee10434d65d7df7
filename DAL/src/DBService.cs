/*
 * Wraps a single database back end, chosen by provider name, behind static methods that the rest
 * of the program calls without knowing which engine is in use. LoadCurrentDBService must run
 * first: it builds the back-end service, keeps it in CurrentDBService and, by default, caches
 * every table's columns, foreign keys, identities and triggers as TableEntry objects. Most other
 * methods forward to that stored service. The metadata lookups (FindTable, IsStartPointValid,
 * trigger changes) read or update the cached list. CheckConnection, IfQueueTableExists and
 * RepairQueueTable instead build a temporary service from their own connection string and close it
 * afterwards.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace DAL
{

    /// <summary>
    /// All members are static, so the whole process shares one current back end and one metadata
    /// cache.
    /// </summary>
    public class DBService
    {
        /// <summary>
        /// Built by LoadTableList with one TableEntry per distinct table name, in the order the
        /// back end lists the tables; it stays null until a load runs with LoadTables true.
        /// </summary>
        private static List<TableEntry> _Tables;
        public static List<TableEntry> Tables
        {
            get { return DBService._Tables; }                                         
        }

        /// <summary>
        /// Holds the table names already added during a load, so that a second row with the same
        /// name is skipped.
        /// </summary>
        private static List<String> _AllTablesList;
        public static List<String> AllTablesList
        {
            get { return DBService._AllTablesList; }
        }

        /// <summary>
        /// Set to true only when a table named exactly MESSAGES has a column named exactly
        /// message_type; LoadTableList clears it before every rebuild.
        /// </summary>
        public static Boolean HasMESSAGES_Type = false;

        /// <summary>
        /// Set by LoadCurrentDBService and stays null for an unrecognised provider name; the
        /// forwarding methods below dereference it directly.
        /// </summary>
        private static IDBService CurrentDBService;

        public static bool IsMSSQL {
            get
            {
                // The is test yields false when no service is loaded as well as for the other
                // engines.
                return CurrentDBService is MSSQLDBService;
            }
        }

        /// <summary>
        /// Opens a throwaway service only to read its database name into InitCatalog and leaves
        /// CurrentDBService untouched; for an unknown provider InitCatalog keeps the caller's
        /// value.
        /// </summary>
        public static void CheckConnection(String ConnectionString, String ProviderName, ref string InitCatalog)
        {
            IDBService idbService = GetServiceByProvider(ConnectionString, ProviderName);
            if (idbService != null)
            {
                InitCatalog = idbService.DataBaseName;
                idbService.CloseConnection();
            }                
        }

        /// <summary>
        /// Builds a throwaway service and returns true only when its reported database name is the
        /// empty string.
        /// </summary>
        public static bool IsInitialCatalogEmpty(String ConnectionString, String ProviderName)
        {
            IDBService idbService = GetServiceByProvider(ConnectionString, ProviderName);
            idbService.CloseConnection();
            return idbService.DataBaseName == "";            
        }

        /// <summary>
        /// Replaces the current back end: it closes the old service, builds the new one, optionally
        /// reloads the metadata cache, then closes the new connection. Any exception is rethrown as
        /// an ApplicationException whose text is prefixed by a connection-failure message. With
        /// LoadTables false the previous cache is kept as it was.
        /// </summary>
        public static void LoadCurrentDBService(String ConnectionString, String ProviderName, bool LoadTables = true)
        {
            try
            {
                // The old service is closed before the reference is overwritten, because after
                // that line nothing else refers to it.
                if (CurrentDBService != null)
                    CurrentDBService.CloseConnection();
                                
                CurrentDBService = GetServiceByProvider(ConnectionString, ProviderName);                

                // LoadTableList uses CurrentDBService, so an unknown provider at this point fails
                // and the catch block wraps the error.
                if(LoadTables)
                    LoadTableList();
                if(CurrentDBService!=null)
                    CurrentDBService.CloseConnection();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to establish connection to your Data Base. " 
                    + System.Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Returns a connection object from the current back end that the caller owns and must hand
        /// back to CloseGenericConnection; the overloads below that take an Object connection
        /// expect one of these.
        /// </summary>
        public static Object CreateGenericConnection()
        {
            return CurrentDBService.GetGenericConnection();
        }

        public static void CloseGenericConnection(Object Connection)
        {
            CurrentDBService.CloseGenericConnection(Connection);
        }

        /// <summary>
        /// Matches the provider name exactly and case-sensitively against three values and returns
        /// null for any other; each call constructs a new service.
        /// </summary>
        private static IDBService GetServiceByProvider(String ConnectionString, String ProviderName)
        {
            switch (ProviderName)
            {
                case "System.Data.SqlClient": 
                    return new MSSQLDBService(ConnectionString);
                case "mysql": 
                    return new MySQLDBService(ConnectionString);
                case "SQLite": 
                    return new SQLiteDBService(ConnectionString);
            }
            return null;
        }

        /// <summary>
        /// Fetches five metadata tables once and then, for each table row, filters the other four
        /// by table name with DataTable.Select to build its TableEntry. Each fetch that returns
        /// null raises an ApplicationException, which LoadCurrentDBService wraps, so the later null
        /// checks always pass.
        /// </summary>
        private static void LoadTableList()
        {
            // Cleared together with the lists so that a flag from a previously loaded database
            // does not survive a reload.
            HasMESSAGES_Type = false;
            _AllTablesList = new List<String>();
            _Tables = new List<TableEntry>();
            DataTable AllTables = CurrentDBService.GetTablesList();
            if (AllTables == null) throw new ApplicationException("AllTables is NULL");
            DataTable AllColumns = CurrentDBService.GetColumnsList();
            if (AllColumns == null) throw new ApplicationException("AllColumns is NULL");
            // The identity query receives the already fetched table list rather than querying the
            // database on its own.
            DataTable AllIdentities = CurrentDBService.GetIdentitiesList(AllTables);
            if (AllIdentities == null) throw new ApplicationException("AllIdentities is NULL");
            DataTable AllForeignKeys = CurrentDBService.GetAllForeignKeys();
            if (AllForeignKeys == null) throw new ApplicationException("AllForeignKeys is NULL");
            DataTable AllTriggers = CurrentDBService.GetTriggersList();
            if (AllTriggers == null) throw new ApplicationException("AllTriggers is NULL");
            TableEntry te = null;
            DataRow[] rows = null;
            DataRow[] fk_rows = null;
            DataRow[] id_rows = null;
            DataRow[] trig_rows = null;
            String tableName = "";
            if (AllTables != null)
            {
                foreach (DataRow row in AllTables.Rows)
                {
                    tableName = row["Name"].ToString();
                    // The first row for a name wins; a later duplicate adds no second entry or
                    // metadata.
                    if (_AllTablesList.Contains(tableName)) continue; // do not add the same table twice!                    
                    
                    _AllTablesList.Add(tableName);
                    if (AllColumns != null)
                        rows = AllColumns.Select("TABLE_NAME = '" + tableName + "'", "");
                    if (AllForeignKeys != null)
                        fk_rows = AllForeignKeys.Select("FK_Table='" + tableName + "'", "");
                    if (AllIdentities != null)
                        id_rows = AllIdentities.Select("TableName ='" + tableName + "'", "");
                    if (AllTriggers != null)
                        trig_rows = AllTriggers.Select("TABLE_NAME ='" + tableName + "'", "");
                    te = new TableEntry(tableName, rows, fk_rows, id_rows, trig_rows);
                    _Tables.Add(te);


                    // Both this table-name test and the column-name test below are case-sensitive,
                    // unlike FindTable.
                    if (te.TableName == "MESSAGES")
                    {
                        foreach (TableColumn tc in te.ColumnsList)
                        {
                            if (tc.ColumnName == "message_type")
                            {
                                HasMESSAGES_Type = true;
                                break;
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Scans the cache linearly and compares names upper-cased, so "messages" finds MESSAGES;
        /// it returns the first match or null.
        /// </summary>
        public static TableEntry FindTable(String TableName)
        {
            foreach (TableEntry te in _Tables)
            {
                if (te.TableName.ToUpper() == TableName.ToUpper())
                {
                    return te;
                }
            }
            return null; // not found
        }

        /// <summary>
        /// Uses the same case-insensitive scan as FindTable but returns the table's Triggers list,
        /// or null when the table is not cached.
        /// </summary>
        public static List<Trigger> FindTriggersByTable(String TableName)
        {
            foreach (TableEntry te in _Tables)
            {
                if (te.TableName.ToUpper() == TableName.ToUpper())
                {
                    return te.Triggers;
                }
            }
            return null; // not found
        }
        
        /// <summary>
        /// The table name is appended as given, so it must already be in the form the engine
        /// accepts in a FROM clause.
        /// </summary>
        public static DataTable GetAllDataFromTable(String TableName)
        {
            return CurrentDBService.GetTable(TableName, "SELECT * FROM " + TableName);
        }
        
        /// <summary>
        /// Existence is inferred from whether a full SELECT on the table throws, so any error, not
        /// only a missing table, yields false, and on success every row is read.
        /// </summary>
        public static bool IfTableExists(String TableName)
        {
            try
            {
                GetAllDataFromTable(TableName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// WhereValue is appended verbatim, so callers quote text themselves: TblName DICOM_FILES,
        /// WhereField file_id and WhereValue 5 give "select * from DICOM_FILES where file_id=5". It
        /// returns null both for no rows and for an error; ErrMess is set only in the error case.
        /// </summary>
        public static DataRowCollection GetDataRowsSet(string TblName, string WhereField, string WhereValue, ref string ErrMess)
        {
            try
            {
                string strSQL = "select * from " + TblName + " where " + WhereField + "=" + WhereValue;
                DataTable dt = CurrentDBService.GetTable(TblName, strSQL);
                if (dt == null || dt.Rows.Count == 0)
                    return null;
                else
                {
                    return dt.Rows;
                }                
            }
            catch (Exception ex)
            {
                ErrMess = ex.Message;
                return null;
            }
        }

        public static DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue)
        {
            return CurrentDBService.GetOneDataRow(TblName, WhereField, WhereValue);
        }

        /// <summary>
        /// Transaction control is delegated to the current service; ExecuteQuery's UseTransaction
        /// flag decides whether a statement joins it.
        /// </summary>
        public static void StartTransaction()
        {
            CurrentDBService.StartTransaction();
        }

        public static void CommitTransaction()
        {
            CurrentDBService.CommitTransaction();
        }

        public static void RollbackTransaction()
        {
            CurrentDBService.RollbackTransaction();
        }
        
        public static void ExecuteQuery(String commandText, bool UseTransaction)
        {
            CurrentDBService.ExecuteQuery(commandText, UseTransaction);
        }
        
        public static Object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns,
            List<string> values, ref string SQLStr)
        {
            return CurrentDBService.InsertRow(TableName, HasIdentity, columns, values, ref SQLStr);
        }

        /// <summary>
        /// Each component is passed as an unpadded decimal string, so day 7 and hour 9 become "7"
        /// and "9", not "07" and "09"; the engine-specific method assembles the literal.
        /// </summary>
        public static string BuildDateToSQL(DateTime dt)
        {
            return BuildDateToSQLFromValues(dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(),
                                      dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
        }
        
        public static string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear,
                                                 string pHour, string pMinute, string pSecond)
        {
            return CurrentDBService.BuildDateToSQLFromValues(pDay, pMonth, pYear, pHour, pMinute, pSecond);
        }

        public static String GetCONFIGURATIONValue(String ConfigKey, bool CheckForNotExist = false)
        {
            return CurrentDBService.GetCONFIGURATIONValue(ConfigKey, CheckForNotExist);
        }

        public static void DeleteConfigurationKey(String ConfigKey)
        {
            CurrentDBService.DeleteConfigurationKey(ConfigKey);
        }

        /// <summary>
        /// Reads the whole CONFIGURATION table and removes the rows whose Key contains "_last_id",
        /// such as a key mapper_last_id. The changes stay in the returned DataTable and are not
        /// written back to the database.
        /// </summary>
        public static DataTable GetConfigurationValues()
        {            
            DataTable dt = CurrentDBService.GetTable("CONFIGURATION", "SELECT * FROM CONFIGURATION");
            
            if (dt != null && dt.Rows.Count > 0)
            {
                // iterate backwards through all rows and delete those whose key contains _last_id
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    if (dt.Rows[i]["Key"].ToString().Contains("_last_id"))
                        dt.Rows[i].Delete();                        
                }
                // AcceptChanges removes the rows marked as deleted from Rows, so callers never see
                // them.
                dt.AcceptChanges();
            }
            return dt;
        }

        public static void UpdateCONFIGURATIONValue(String ConfigKey, String ConfigValue,
            String ConfigDesc)
        {
            CurrentDBService.UpdateCONFIGURATIONValue(ConfigKey, ConfigValue, ConfigDesc);                                                                          
        }

        public static void InsertCONFIGURATIONValue(String ConfigKey, String ConfigValue,
    String ConfigDesc)
        {
            CurrentDBService.InsertCONFIGURATIONValue(ConfigKey, ConfigValue, ConfigDesc);                                                                          
        }

        public static void UpdateCONFIGURATIONValue(Object Connection, String ConfigKey, String ConfigValue)
        {
            CurrentDBService.UpdateCONFIGURATIONValue(Connection, ConfigKey, ConfigValue);
        }

        /// <summary>
        /// True only when the table is cached (matched case-insensitively) and FindColumnByName
        /// finds the field in it.
        /// </summary>
        public static Boolean IsStartPointValid(String StartTable, String StartField)
        {
            TableEntry te = FindTable(StartTable);
            if (te != null)
            {
                if (te.FindColumnByName(StartField) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks a temporary service for the queue table and closes it in the finally block even
        /// when the lookup throws. Any exception makes the method return null. With an unrecognised
        /// provider the call at the last line of the try block also ends in the catch block, so the
        /// result is null too.
        /// </summary>
        public static DataTable IfQueueTableExists(String ConnectionString, String ProviderName, String QueueTableName)
        {
            try
            {
                IDBService idbService = GetServiceByProvider(ConnectionString, ProviderName);
                if (idbService != null)
                {
                    try
                    {
                        return idbService.IfQueueTableExists(ConnectionString, QueueTableName);
                    }
                    finally
                    {
                        idbService.CloseConnection();
                    }
                }
                return GetServiceByProvider(ConnectionString, ProviderName).IfQueueTableExists(ConnectionString, QueueTableName);                
            }
            catch (Exception)
            {
                return null; // table does not exist
            }                
        }

        /// <summary>
        /// Requires all twelve que_ columns; the else-if chain stops at the first missing one, and
        /// a single miss makes the result false.
        /// </summary>
        public static Boolean IsQueueTableValid(DataTable dt)
        {
            Boolean TableValid = true;
            if (!dt.Columns.Contains("que_id"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_start_value"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_event_type"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_data_type"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_last_error_message"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_status"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_last_error_code"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_retry_count"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_creation_date"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_update_date"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_app_name"))
                TableValid = false;
            else if (!dt.Columns.Contains("que_app_facility"))
                TableValid = false;

            return TableValid;
        }

        public static DataTable GetMessagesQueue(String QueueTableName, int MaximumRetries, int RetryFrequency)
        {
            return CurrentDBService.GetMessagesQueue(QueueTableName, MaximumRetries, RetryFrequency);
        }

        public static void UpdateQueueRow(String QueueTableName, QueueRow rowToUpdate)
        {
            CurrentDBService.UpdateQueueRow(QueueTableName, rowToUpdate);
        }

        /// <summary>
        /// QueueId is formatted as a plain integer into the WHERE clause, and the statement runs
        /// without the transaction flag.
        /// </summary>
        public static void DeleteQueueRow(String QueueTableName, long QueueId)
        {
            CurrentDBService.ExecuteQuery(
                "DELETE FROM " + QueueTableName + " WHERE que_id=" + QueueId.ToString(), false);
        }

        public static void InsertQueueRow(String QueueTableName, QueueRow rowToInsert, String RemoteApplicationName,
            String RemoteApplicationFacility)
        {
            CurrentDBService.InsertQueueRow(QueueTableName, rowToInsert, RemoteApplicationName, RemoteApplicationFacility);
        }

        /// <summary>
        /// Calls the engine's static text builder, so no connection is needed; an unrecognised
        /// provider gets an empty string.
        /// </summary>
        public static String GetRepairQueueTableText(String ProviderName, String QueueTableName, Boolean AddDrop)
        {
            switch (ProviderName)
            {
                case "System.Data.SqlClient": return MSSQLDBService.GetRepairQueueTableText(
                    QueueTableName, AddDrop);
                case "mysql": return MySQLDBService.GetRepairQueueTableText(QueueTableName, AddDrop);
                case "SQLite": return SQLiteDBService.GetRepairQueueTableText(QueueTableName, AddDrop);
            }
            return "";
        }

        /// <summary>
        /// Repairs through a temporary service built from the given connection string; an
        /// unrecognised provider does nothing.
        /// </summary>
        public static void RepairQueueTable(String ConnectionString, String ProviderName, 
            String QueueTableName)
        {
            IDBService idbService = GetServiceByProvider(ConnectionString, ProviderName);
            if(idbService!=null)
            {
                idbService.RepairQueueTable(ConnectionString, QueueTableName);
                idbService.CloseConnection();
            }
        }

        public static DataTable GetTRANSFER_SYNTAX_GROUP()
        {
            return CurrentDBService.GetTable("TRANSFER_SYNTAX_GROUP", "SELECT * FROM TRANSFER_SYNTAX_GROUP");
        }

        public static DataTable GetDICOMApplications()
        {
            return CurrentDBService.GetTable("DICOM_APPLICATIONS", "SELECT * FROM DICOM_APPLICATIONS");
        }

        public static void InsertDICOMApplication(String alias, String ae_title,
            String host, String port, String TS_group)
        {
            CurrentDBService.InsertDICOMApplication(alias, ae_title, host, port, TS_group);
        }

        public static void UpdateDICOMApplication(int ApplicationId, String alias, String ae_title,
            String host, String port, String TS_group)
        {
            CurrentDBService.UpdateDICOMApplication(ApplicationId, alias, ae_title, host, port, TS_group);
        }

        public static void DeleteDICOMApplication(int ApplicationId)
        {
            // Runs outside any transaction, matching rows by their integer id.
            CurrentDBService.ExecuteQuery("DELETE FROM DICOM_APPLICATIONS WHERE id=" + ApplicationId, false);
        }

        /// <summary>
        /// Drops the trigger in the database first and only then removes it from the cache, so the
        /// cache is not touched if the drop throws. An empty TableName skips the cache update.
        /// </summary>
        public static void DropTrigger(String TableName, String triggerName)
        {            
            CurrentDBService.DropTrigger(triggerName);
            // must update the list of triggers as well, otherwise it will reappear in UI
            if (TableName != "")
            {
                TableEntry te = FindTable(TableName);
                if (te != null)
                {
                    foreach (Trigger t in te.Triggers)
                    {
                        if (t.TriggerName == triggerName)
                        {
                            te.Triggers.Remove(t);
                            // Leaving the loop right after Remove is needed: continuing a foreach
                            // over a List that has just been changed throws
                            // InvalidOperationException.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The trigger text runs outside any transaction before the cache is touched, so a failing
        /// statement leaves the cached trigger list unchanged; a table missing from the cache is
        /// not updated.
        /// </summary>
        public static void CreateTrigger(String TableName, String triggerName, String triggerText)
        {
            ExecuteQuery(triggerText, false);

            TableEntry te = FindTable(TableName);
            if (te != null)
            {
                te.Triggers.Add(new Trigger(TableName, triggerName, triggerText));
            }
        }

        public static String GetCreateTriggerText(String TriggerName, String EventType, String TableName,
            String FieldName, String MessTypeField)
        {
            String EvtType = EventType;
            // Event types longer than five characters are cut into their first three characters, a
            // caret and the next three: "ADTA01" becomes "ADT^A01", and anything past the sixth
            // character is dropped. Shorter values pass through unchanged.
            if (EventType.Length > 5)
            {
                EvtType = EventType.Substring(0, 3) + "^" + EventType.Substring(3, 3);
            }
            return CurrentDBService.GetCreateTriggerText(TriggerName, EvtType, TableName, FieldName, MessTypeField);
        }

        public static String GetDropTriggerText(String TriggerName)
        {
            return CurrentDBService.GetDropTriggerText(TriggerName);
        }


        /// <summary>
        /// Uses a caller-supplied connection, normally from CreateGenericConnection, so that
        /// several batches can share one connection. LastID, NewState and PacketSize are passed to
        /// the engine unchanged.
        /// </summary>
        public static DataTable GetDICOMFilesForMapping(Object connection, String TableName, string IdField,
            string StateField, string RelPathField, int LastID, int NewState, int PacketSize)
        {
            return CurrentDBService.GetDICOMFilesForMapping(connection, TableName, IdField, StateField,
                RelPathField, LastID, NewState, PacketSize);
        }
        
        public static void UpdateDICOMFileAfterMapping(Object connection, String TableName, string IdField,
            string StateField, int FileID, int NewState)
        {
            CurrentDBService.UpdateDICOMFileAfterMapping(connection, TableName, IdField, StateField,
                FileID, NewState);
        }

        /// <summary>
        /// Reads all of DICOM_FILES and returns file_id from the first row in the order the engine
        /// returns it, or "0" when nothing comes back.
        /// </summary>
        public static String GetFirstDICOMFileID()
        {
            DataTable dt = CurrentDBService.GetTable("DICOM_FILES", "SELECT * FROM DICOM_FILES");
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["file_id"].ToString();
            else
                return "0";
        }

        /// <summary>
        /// Reads a stored integer from CONFIGURATION. An empty result makes it insert the key with
        /// value 0, and a value that Convert.ToInt32 rejects (for example "abc") is overwritten
        /// with 0; in both cases it returns 0.
        /// </summary>
        public static int GetLastProccessedByMapperID(string confKey)
        {
            string ID = CurrentDBService.GetCONFIGURATIONValue(confKey, false);
            if (ID == "")
            {
                CurrentDBService.InsertCONFIGURATIONValue(confKey, "0", "Last ID processed by DICOM mapper");
                return 0;
            }
            else
            {
                try
                {
                    return Convert.ToInt32(ID);
                }
                catch (Exception)
                {
                    CurrentDBService.UpdateCONFIGURATIONValue(confKey, "0");
                    return 0;
                }
            }
        }

    }
}
