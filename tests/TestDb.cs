/*
 * Gives each test a throwaway database: the constructor picks SQLite or MariaDB from the provider
 * string, creates the empty store, then runs the shipped configuration script and the two CREATE
 * TABLE statements through Execute. Execute and Scalar each open and close their own connection
 * per call, so no connection is held between calls. Dispose drops the MariaDB database, or clears
 * the SQLite connection pools.
 */
using System;
using System.Data.Common;
using System.IO;
using MySql.Data.MySqlClient;
using System.Data.SQLite;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>DBService is one static instance: the tests that use it run one at a time.</summary>
    [CollectionDefinition("DB", DisableParallelization = true)]
    public class DbCollection { }

    /// <summary>
    /// A database of its own for one test: an SQLite file, or a MariaDB database on 127.0.0.1 (user made
    /// by build-and-test.sh), with CONFIGURATION from the shipped SQL and two mapped tables,
    /// PATIENT and VISIT (a child of PATIENT).
    /// </summary>
    sealed class TestDb : IDisposable
    {
        public const string MariaDBServer = "Server=127.0.0.1;Port=3306;Uid=hl7test;Pwd=hl7test;";
        public readonly string Provider, ConnectionString, Name;

        public TestDb(string provider)
        {
            Provider = provider;
            bool sqlite = provider == "SQLite";
            // The name is "hl7test_" plus the first 8 hex digits of a new GUID, so repeated runs
            // don't collide; for SQLite it is then replaced by the full file path.
            Name = "hl7test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            if (sqlite)
            {
                Name = Path.Combine(Programs.NewFolder("db"), Name + ".db");
                ConnectionString = "Data Source=" + Name + "; Version=3;";
                SQLiteConnection.CreateFile(Name);
            }
            else
            {
                // This runs against the bare server string, since the database doesn't exist yet;
                // Provider must already be set because Open chooses the client from it.
                Execute(MariaDBServer, "CREATE DATABASE " + Name);
                ConnectionString = MariaDBServer + "Database=" + Name + ";";
            }
            // ConnectionString is assigned on both branches before this point, as Execute(sql)
            // depends on it.
            Execute(File.ReadAllText(Path.Combine(Programs.Bin, "sql", sqlite ? "CONFIGURATION.sqlite.sql" : "CONFIGURATION.mariadb.sql")));
            // Auto-increment syntax differs per provider, so the id column text is chosen once and
            // shared by both tables.
            string id = sqlite ? "id INTEGER PRIMARY KEY AUTOINCREMENT" : "id int NOT NULL AUTO_INCREMENT PRIMARY KEY";
            Execute("CREATE TABLE PATIENT (" + id + ", last_name varchar(50), first_name varchar(50), birth_date datetime);" +
                    "CREATE TABLE VISIT (" + id + ", patient_id int, visit_number varchar(20), FOREIGN KEY (patient_id) REFERENCES PATIENT(id));");
        }

        DbConnection Open(string connectionString)
        {
            // Any provider other than exactly "SQLite" is opened as MariaDB.
            DbConnection conn = Provider == "SQLite" ? (DbConnection)new SQLiteConnection(connectionString) : new MySqlConnection(connectionString);
            conn.Open();
            return conn;
        }

        void Execute(string connectionString, string sql)
        {
            using (var conn = Open(connectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public void Execute(string sql) { Execute(ConnectionString, sql); }

        public object Scalar(string sql)
        {
            using (var conn = Open(ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // The SQLite file itself is left in place; only pooled connections are released.
            if (Provider == "SQLite")
                SQLiteConnection.ClearAllPools();
            else
                Execute(MariaDBServer, "DROP DATABASE IF EXISTS " + Name);
        }
    }
}
