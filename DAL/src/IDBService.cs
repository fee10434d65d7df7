/*
 * Declares what one database backend has to provide: reading the schema (tables, columns,
 * identities, foreign keys, triggers), reading and inserting rows, transactions, the CONFIGURATION
 * key and value store, the outbound message queue, DICOM application and file records, and the
 * text of trigger statements. Several members take or hand back connections typed as object, so no
 * member names a provider-specific class. A caller gets such a connection from
 * GetGenericConnection and gives it back through CloseGenericConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DAL
{
    /// <summary>
    /// One database backend (SQL Server, MySQL/MariaDB, SQLite) as DBService drives it.
    /// </summary>
    public interface IDBService
    {
        string DataBaseName { get; }

        void CloseConnection();
        /// <summary>
        /// Typed as object, so each backend can hand back its own connection class;
        /// CloseGenericConnection takes the same object back.
        /// </summary>
        object GetGenericConnection();
        void CloseGenericConnection(object Connection);

        DataTable GetTablesList();
        DataTable GetColumnsList();
        /// <summary>
        /// The caller supplies the table list as a DataTable, so this call doesn't have to read the
        /// tables again.
        /// </summary>
        DataTable GetIdentitiesList(DataTable AllTables);
        DataTable GetAllForeignKeys();
        DataTable GetTriggersList();

        DataTable GetTable(string TblName, string SQLText);
        DataRow GetOneDataRow(string TblName, string WhereField, string WhereValue);

        void StartTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        /// <summary>
        /// UseTransaction picks whether the statement runs inside the transaction that
        /// StartTransaction opened.
        /// </summary>
        void ExecuteQuery(string SQLText, bool UseTransaction);
        /// <summary>
        /// SQLStr is passed by ref, so an implementation can give the built SQL text back to the
        /// caller. The result is object, so each backend can return its own value type.
        /// </summary>
        object InsertRow(string TableName, bool HasIdentity, List<TableColumn> columns, List<string> values, ref string SQLStr);
        /// <summary>
        /// The date and time parts come in as separate strings and the result is SQL text, so each
        /// backend can write its own date literal.
        /// </summary>
        string BuildDateToSQLFromValues(string pDay, string pMonth, string pYear, string pHour, string pMinute, string pSecond);

        string GetCONFIGURATIONValue(string ConfigKey, bool CheckForNotExist);
        void DeleteConfigurationKey(string ConfigKey);
        void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue);
        void UpdateCONFIGURATIONValue(string ConfigKey, string ConfigValue, string ConfDesc);
        /// <summary>
        /// This overload takes a connection, so the update can run on a connection the caller
        /// already holds rather than a new one.
        /// </summary>
        void UpdateCONFIGURATIONValue(object Connection, string ConfigKey, string ConfigValue);
        void InsertCONFIGURATIONValue(string ConfigKey, string ConfigValue, string Description);

        DataTable IfQueueTableExists(string ConnectionString, string TableName);
        DataTable GetMessagesQueue(string QueueTableName, int MaximumRetries, int RetryFrequency);
        void UpdateQueueRow(string QueueTableName, QueueRow rowToUpdate);
        void InsertQueueRow(string QueueTableName, QueueRow row, string RemoteApplicationName, string RemoteApplicationFacility);
        void RepairQueueTable(string ConnectionString, string QueueTableName);

        void InsertDICOMApplication(string alias, string ae_title, string host, string port, string TS_group);
        void UpdateDICOMApplication(int ApplicationId, string alias, string ae_title, string host, string port, string TS_group);

        void DropTrigger(string triggerName);
        string GetCreateTriggerText(string TriggerName, string EventType, string TableName, string FieldName, string MessTypeField);
        string GetDropTriggerText(string TriggerName);

        /// <summary>
        /// The table and column names are parameters, so the caller decides the layout of the file
        /// table for each call.
        /// </summary>
        DataTable GetDICOMFilesForMapping(object connection, string TableName, string IdField, string StateField,
            string RelPathField, int LastID, int NewState, int PacketSize);
        void UpdateDICOMFileAfterMapping(object connection, string TableName, string IdField, string StateField,
            int FileID, int NewState);
    }
}
