/*
 * Exercises the static DBService data layer against a real SQLite or MySQL database that TestDb
 * builds for each test. SQL Server statements are checked only as generated text. DBService keeps
 * the schema that LoadCurrentDBService read, so each test creates its tables or queue table first
 * and loads afterwards. It reloads whenever it needs to see changes, such as a new trigger. The
 * tests share that static state, so they sit in the "DB" collection, and xUnit does not run tests
 * of one collection in parallel.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using DAL;
using IHL7;
using Xunit;

namespace HL7Engine.Tests
{
    [Collection("DB")]
    public class DalTests
    {
        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void LoadCurrentDBServiceListsTablesColumnsIdentitiesAndForeignKeys(string provider)
        {
            using (var db = new TestDb(provider))
            {
                DBService.LoadCurrentDBService(db.ConnectionString, provider);

                // TestDb's schema holds exactly these three tables. The lookup by "visit" finds
                // VISIT, so FindTable matches names regardless of case.
                Assert.Equal(new[] { "CONFIGURATION", "PATIENT", "VISIT" }, DBService.AllTablesList.OrderBy(t => t).ToArray());
                TableEntry visit = DBService.FindTable("visit");
                Assert.Equal(new[] { "id", "patient_id", "visit_number" }, visit.ColumnsList.Select(c => c.ColumnName).OrderBy(c => c).ToArray());
                Assert.True(visit.FindColumnByName("id").IsIdentity);
                Assert.False(visit.FindColumnByName("patient_id").IsIdentity);
                Assert.Equal(20, visit.FindColumnByName("visit_number").ColumnLength);
                ForeignKey fk = Assert.Single(visit.FKList);
                // The key's child column, parent table and parent column are joined into one
                // string so that a single assert covers all three.
                Assert.Equal("patient_id>PATIENT.id", fk.FK_field + ">" + fk.ParentTableName + "." + fk.PK_field);
                Assert.Empty(DBService.FindTable("PATIENT").FKList);
                // IsStartPointValid accepts an existing column of an existing table and rejects an
                // unknown column.
                Assert.True(DBService.IsStartPointValid("PATIENT", "last_name"));
                Assert.False(DBService.IsStartPointValid("PATIENT", "nothing"));
            }
        }

        [Fact]
        public void AnUnknownProviderOrServerFailsToConnect()
        {
            // An unsupported provider name and an unreachable MySQL server (port 1 on loopback)
            // both surface as ApplicationException.
            Assert.Throws<ApplicationException>(() => DBService.LoadCurrentDBService("Data Source=x", "oracle"));
            Assert.Throws<ApplicationException>(() => DBService.LoadCurrentDBService("Server=127.0.0.1;Port=1;Uid=x;Pwd=x;Database=x;", "mysql"));
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void CreatedTriggerQueuesEachNewStartRowUntilDropped(string provider)
        {
            using (var db = new TestDb(provider))
            {
                // The queue table has to exist before the PATIENT insert fires the trigger,
                // because the trigger writes into it.
                DBService.RepairQueueTable(db.ConnectionString, provider, "HL7_QUEUE");
                DBService.LoadCurrentDBService(db.ConnectionString, provider);
                // The empty last argument sets no message-type filter column, so every new PATIENT
                // row is queued. The SQL Server test below shows a filter column adding a WHERE
                // clause.
                DBService.CreateTrigger("PATIENT", "trg_ADTA01", DBService.GetCreateTriggerText("trg_ADTA01", "ADTA01", "PATIENT", "id", ""));
                db.Execute("INSERT INTO PATIENT (last_name) VALUES ('Doe')");

                DataRow row = Assert.Single(DBService.GetAllDataFromTable("HL7_QUEUE").Rows.Cast<DataRow>());
                // The queued row carries status 2, the event type, the start table and field, and
                // the new row's id, which is taken from MAX(id). The event type is compared after
                // trimming.
                Assert.Equal("2|ADTA01|PATIENT|id|" + db.Scalar("SELECT MAX(id) FROM PATIENT"),
                    string.Join("|", row["que_status"], row["que_event_type"].ToString().Trim(), row["que_start_table"], row["que_start_field"], row["que_start_value"]));

                // A reload reads the trigger back from the database, together with its creation
                // text, which refers to HL7_QUEUE.
                DBService.LoadCurrentDBService(db.ConnectionString, provider);
                Assert.Equal("trg_ADTA01", Assert.Single(DBService.FindTriggersByTable("PATIENT")).TriggerName);
                Assert.Contains("HL7_QUEUE", DBService.FindTriggersByTable("PATIENT")[0].CreateText);

                DBService.DropTrigger("PATIENT", "trg_ADTA01");
                Assert.Empty(DBService.FindTriggersByTable("PATIENT"));
                // With the trigger dropped, this second insert queues nothing, so the count stays
                // at the first row's 1.
                db.Execute("INSERT INTO PATIENT (last_name) VALUES ('Roe')");
                Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM HL7_QUEUE")));
                // The reload shows the trigger is gone from the database itself, not only from the
                // loaded list.
                DBService.LoadCurrentDBService(db.ConnectionString, provider);
                Assert.Empty(DBService.FindTriggersByTable("PATIENT"));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void QueueTableIsRepairedAndItsRowsInsertedReadUpdatedAndDeleted(string provider)
        {
            using (var db = new TestDb(provider))
            {
                // IfQueueTableExists returns null when no queue table exists. A table with only
                // que_id fails IsQueueTableValid until RepairQueueTable rebuilds it.
                Assert.Null(DBService.IfQueueTableExists(db.ConnectionString, provider, "HL7_QUEUE"));
                db.Execute("CREATE TABLE HL7_QUEUE (que_id int)");
                Assert.False(DBService.IsQueueTableValid(DBService.IfQueueTableExists(db.ConnectionString, provider, "HL7_QUEUE")));
                DBService.RepairQueueTable(db.ConnectionString, provider, "HL7_QUEUE");
                Assert.True(DBService.IsQueueTableValid(DBService.IfQueueTableExists(db.ConnectionString, provider, "HL7_QUEUE")));

                DBService.LoadCurrentDBService(db.ConnectionString, provider);
                var row = new QueueRow { Status = MessageStatus.Waiting, Event_type = "ADTA01", Start_table = "PATIENT", Start_field = "id",
                    Start_value = 7, Data_type = "0", Last_error_message = "" };
                // The apostrophe in the facility name checks that the value survives quoting into
                // the SQL text.
                DBService.InsertQueueRow("HL7_QUEUE", row, "RIS", "Ward's");
                Thread.Sleep(1100); // the age test compares whole seconds

                // With a limit of 3 retries and a frequency of 0 seconds, the waiting row, now
                // over a second old, is returned.
                DataTable waiting = DBService.GetMessagesQueue("HL7_QUEUE", 3, 0);
                DataRow r = Assert.Single(waiting.Rows.Cast<DataRow>());
                Assert.Equal("ADTA01|PATIENT|id|7|RIS|Ward's", string.Join("|", r["que_event_type"].ToString().Trim(), r["que_start_table"],
                    r["que_start_field"], r["que_start_value"], r["que_app_name"], r["que_app_facility"]));

                row.Id = Convert.ToInt64(r["que_id"]);
                row.Status = MessageStatus.SendingFailed;
                row.Retry_count = 3;
                row.Last_error_code = 5;
                row.Last_error_message = "no 'ACK'";
                // The assert below shows SendingFailed stored as 6 and the single quotes removed
                // from the error message.
                DBService.UpdateQueueRow("HL7_QUEUE", row);
                Assert.Equal("6|3|5|no ACK", string.Join("|", db.Scalar("SELECT que_status FROM HL7_QUEUE"), db.Scalar("SELECT que_retry_count FROM HL7_QUEUE"),
                    db.Scalar("SELECT que_last_error_code FROM HL7_QUEUE"), db.Scalar("SELECT que_last_error_message FROM HL7_QUEUE")));
                Assert.Empty(DBService.GetMessagesQueue("HL7_QUEUE", 3, 0).Rows); // retries used up

                // The row is deleted by the id read back from the queue, which leaves the table
                // empty.
                DBService.DeleteQueueRow("HL7_QUEUE", row.Id);
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM HL7_QUEUE")));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void DicomApplicationsAreInsertedWithTheirTransferSyntaxGroupAndUpdated(string provider)
        {
            using (var db = new TestDb(provider))
            {
                // The test creates this table itself, using each provider's auto-increment syntax
                // for id.
                db.Execute("CREATE TABLE DICOM_APPLICATIONS (" + (provider == "SQLite" ? "id INTEGER PRIMARY KEY AUTOINCREMENT" : "id int NOT NULL AUTO_INCREMENT PRIMARY KEY") +
                    ", alias varchar(64), ae_title varchar(16), host varchar(64), port int, dcm_profile varchar(64))");
                DBService.LoadCurrentDBService(db.ConnectionString, provider, false);
                DBService.InsertDICOMApplication("PACS", "PACS_AE", "pacs.local", "104", "JPEG");
                // The profile "None" is stored as empty, while "JPEG" is kept, as the expected
                // rows show.
                DBService.InsertDICOMApplication("CT", "CT_AE", "ct.local", "11112", "None");
                // The generated id of the CT row is read back so the update can address it.
                int ct = Convert.ToInt32(db.Scalar("SELECT id FROM DICOM_APPLICATIONS WHERE alias = 'CT'"));
                DBService.UpdateDICOMApplication(ct, "CT2", "CT2_AE", "ct2.local", "4242", "None");

                // PACS is unchanged, and all five fields of the CT row were replaced in place.
                Assert.Equal(new[] { "PACS|PACS_AE|pacs.local|104|JPEG", "CT2|CT2_AE|ct2.local|4242|" }, DBService.GetDICOMApplications().Rows.Cast<DataRow>()
                    .Select(a => string.Join("|", a["alias"], a["ae_title"], a["host"], a["port"], a["dcm_profile"])).ToArray());
            }
        }

        [Fact]
        public void MySqlBinaryColumnKeepsTheBytesOfABase64Value()
        {
            using (var db = new TestDb("mysql"))
            {
                db.Execute("CREATE TABLE IMAGE (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, data varbinary(16))");
                DBService.LoadCurrentDBService(db.ConnectionString, "mysql");
                TableEntry image = DBService.FindTable("IMAGE");
                // The four bytes are given in hex. HEX(data) must return them, so InsertRow writes
                // the decoded bytes into the varbinary column rather than the Base64 text.
                string data = Convert.ToBase64String(new byte[] { 0x00, 0xFF, 0x80, 0x41 });
                string sql = "";
                // The values list runs parallel to ColumnsList, with an empty string for every
                // column except data. The returned id selects the new row.
                object id = DBService.InsertRow("IMAGE", true, image.ColumnsList, image.ColumnsList.Select(c => c.ColumnName == "data" ? data : "").ToList(), ref sql);
                Assert.Equal("00FF8041", db.Scalar("SELECT HEX(data) FROM IMAGE WHERE id = " + id));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void ANewQueueRowIsTakenAtOnceAndAFailedOneAgainAfterTheRetryFrequencyInSeconds(string provider)
        {
            using (var db = new TestDb(provider))
            {
                DBService.RepairQueueTable(db.ConnectionString, provider, "HL7_QUEUE");
                DBService.LoadCurrentDBService(db.ConnectionString, provider);
                var row = new QueueRow { Status = MessageStatus.Waiting, Event_type = "ORUR01", Start_table = "RESULT", Start_field = "id",
                    Start_value = 1, Data_type = "0", Last_error_message = "" };
                DBService.InsertQueueRow("HL7_QUEUE", row, "HIS", "HOSPITAL");
                // With a frequency of 60 seconds, a new waiting row is still returned at once.
                DataRow r = Assert.Single(DBService.GetMessagesQueue("HL7_QUEUE", 3, 60).Rows.Cast<DataRow>());

                row.Id = Convert.ToInt64(r["que_id"]);
                row.Status = MessageStatus.SendingFailed;
                row.Retry_count = 1;
                // With Retry_count 1 under the limit of 3, the failed row is held back only by its
                // age.
                DBService.UpdateQueueRow("HL7_QUEUE", row);
                Thread.Sleep(2100); // the age test compares whole seconds
                // After about two seconds, the failed row is too young for a 60-second frequency
                // but old enough for a 1-second one.
                Assert.Empty(DBService.GetMessagesQueue("HL7_QUEUE", 3, 60).Rows);
                Assert.Single(DBService.GetMessagesQueue("HL7_QUEUE", 3, 1).Rows);
            }
        }

        [Fact]
        public void CheckingAMissingQueueTableLeavesNoConnectionOpen()
        {
            using (var db = new TestDb("mysql"))
            {
                for (int i = 0; i < 3; i++)
                    Assert.Null(DBService.IfQueueTableExists(db.ConnectionString, "mysql", "HL7_QUEUE"));
                // After three checks, the process list holds no connection to the test database
                // other than the one running this query.
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE DB = '" + db.Name + "' AND ID <> CONNECTION_ID()")));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void ConfigurationValuesAreInsertedReadUpdatedAndDeleted(string provider)
        {
            using (var db = new TestDb(provider))
            {
                DBService.LoadCurrentDBService(db.ConnectionString, provider, false);
                // The apostrophe checks that the value survives quoting.
                DBService.InsertCONFIGURATIONValue("root_dir", "/srv/O'Brien", "Root folder");
                Assert.Equal("/srv/O'Brien", DBService.GetCONFIGURATIONValue("root_dir"));

                DBService.UpdateCONFIGURATIONValue("root_dir", "/srv/b", "Images");
                Assert.Equal("/srv/b|Images", db.Scalar("SELECT Value FROM CONFIGURATION") + "|" + db.Scalar("SELECT Description FROM CONFIGURATION"));
                // This overload runs on a connection from CreateGenericConnection, which the
                // caller closes afterwards.
                object conn = DBService.CreateGenericConnection();
                DBService.UpdateCONFIGURATIONValue(conn, "root_dir", "/srv/c");
                DBService.CloseGenericConnection(conn);
                Assert.Equal("/srv/c", DBService.GetCONFIGURATIONValue("root_dir"));

                // A key that is not in CONFIGURATION reads as 0.
                Assert.Equal(0, DBService.GetLastProccessedByMapperID("dicom_last_id"));
                Assert.Equal(new[] { "root_dir" }, DBService.GetConfigurationValues().Rows.Cast<DataRow>().Select(r => r["Key"].ToString()).ToArray());

                DBService.DeleteConfigurationKey("root_dir");
                // After deletion, a missing key reads as "" by default, and as the marker string
                // when the second argument is true.
                Assert.Equal("", DBService.GetCONFIGURATIONValue("root_dir"));
                Assert.Equal("***NotExists***", DBService.GetCONFIGURATIONValue("root_dir", true));
            }
        }

        /// <summary>
        /// GetUninitializedObject creates the instance without running a constructor, so
        /// MSSQLDBService's text methods run without a SQL Server connection.
        /// </summary>
        static T Unopened<T>() { return (T)FormatterServices.GetUninitializedObject(typeof(T)); }

        [Fact]
        public void SqlServerTriggerTextQueuesStatusTwoFilteredByMessageType()
        {
            string ms = Unopened<MSSQLDBService>().GetCreateTriggerText("trg", "ADT^A01", "ORDERS", "id", "msg_type");
            // Newlines are normalized to CRLF, so the expected text matches whatever
            // Environment.NewLine is.
            Assert.Contains("ON  [dbo].[ORDERS]\r\nAFTER INSERT", ms.Replace(Environment.NewLine, "\r\n"));
            // The caret is removed from "ADT^A01" in the queued event type 'ADTA01', while the
            // WHERE filter below keeps the message type as given.
            Assert.Contains("SELECT\r\n2\r\n,GETDATE()\r\n,'ADTA01'\r\n,'ORDERS'\r\n,'id'\r\n,[id]", ms.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains("FROM INSERTED WHERE [msg_type] = 'ADT^A01'", ms);
            // For SQL Server, the drop text is empty.
            Assert.Equal("", Unopened<MSSQLDBService>().GetDropTriggerText("trg"));
        }

        [Fact]
        public void SqlServerQueueRepairTextDropsAndCreatesTheQueueTable()
        {
            // With the third argument true the text drops an existing table first, with false it
            // contains no DROP, and for an unknown provider it is empty. The primary key keeps the
            // name PK_HL7_QUEUE even for MY_QUEUE.
            string ms = DBService.GetRepairQueueTableText("System.Data.SqlClient", "MY_QUEUE", true);
            Assert.Contains("OBJECT_ID(N'[dbo].[MY_QUEUE]')", ms);
            Assert.Contains("DROP TABLE [dbo].[MY_QUEUE]", ms);
            Assert.Contains("[que_id] [int] IDENTITY(1,1) NOT NULL", ms);
            Assert.Contains("CONSTRAINT [PK_HL7_QUEUE] PRIMARY KEY CLUSTERED", ms);
            Assert.DoesNotContain("DROP", DBService.GetRepairQueueTableText("System.Data.SqlClient", "MY_QUEUE", false));
            Assert.Equal("", DBService.GetRepairQueueTableText("oracle", "MY_QUEUE", true));
        }
    }
}
