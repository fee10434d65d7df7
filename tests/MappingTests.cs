/*
 * Exercises the HL7MAPPING rules engine against a TestDb. LoadRules writes a rules XML to a
 * temporary file, loads it into HL7Rules and reads it for one direction and event. The loaded
 * rules then either proceed message XML into database rows or build message text from rows. Seg
 * produces both the inbound message XML and the outbound skeletons, writing every field of a
 * segment and leaving it empty unless a value is given. LoadRules also points the static DBService
 * at the test database, so it must run before any HL7Rules call that touches tables. The last
 * tests check quoting by ProceedTableColumn and the date text that each SQL dialect and
 * ProceedTableRow produce.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using DAL;
using HL7MAPPING;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>
    /// Sharing xUnit's "DB" collection with ServiceTests keeps these classes from running in
    /// parallel, since LoadRules replaces the static current DBService for the whole process.
    /// </summary>
    [Collection("DB")]
    public class MappingTests
    {
        // VISIT's rule comes first: the tables must still be written parents first.
        const string Rules = @"<RULES><Inbound><ADTA01 Enabled=""true"" Response="""">
  <Rule MsgAlias="""" MsgSegment=""PV1"" MsgField=""PV1.19"" SeqNum=""19"" TblName=""VISIT"" TblField=""visit_number"" />
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.5"" SeqNum=""5"" Component=""1"" TblName=""PATIENT"" TblField=""last_name"">family name</Rule>
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.5"" SeqNum=""5"" Component=""2"" TblName=""PATIENT"" TblField=""first_name"" />
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.7"" SeqNum=""7"" TblName=""PATIENT"" TblField=""birth_date"" />
  <MessageFile path=""/nonexistent/a01.hl7"" active=""true"" />
 </ADTA01><ADTA08 Enabled=""false""><Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.3"" SeqNum=""3"" TblName=""NOPE"" TblField=""x"" /></ADTA08></Inbound>
 <Outbound><ADTA01 Enabled=""true"" StartTable=""PATIENT"" StartField=""id"" ACKMappingEvent="""" Response="""">
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.5"" SeqNum=""5"" Component=""1"" TblName=""PATIENT"" TblField=""last_name"" />
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.5"" SeqNum=""5"" Component=""2"" TblName=""PATIENT"" TblField=""first_name"" />
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.7"" SeqNum=""7"" TblName=""PATIENT"" TblField=""birth_date"" />
  <Rule MsgAlias="""" MsgSegment=""PV1"" MsgField=""PV1.2"" SeqNum=""2"" TblName=""**CONSTANT**"" TblField=""I"" />
  <Rule MsgAlias="""" MsgSegment=""PV1"" MsgField=""PV1.19"" SeqNum=""19"" TblName=""VISIT"" TblField=""visit_number"" />
 </ADTA01></Outbound></RULES>";

        /// <summary>One segment of the message XML: fields NAME.first..NAME.last, values given as (number, text) pairs.</summary>
        static string Seg(string name, int first, int last, params object[] values)
        {
            // The segment name is both the outer element and the prefix of each field element,
            // e.g. <PV1><PV1.1 type="ST">…</PV1.1>…</PV1>.
            var sb = new StringBuilder("<" + name + ">");
            // Every field from first to last is written, so unmapped positions are present but
            // empty, as the mapping engine sees them in real messages.
            for (int n = first; n <= last; n++)
            {
                // values alternates number, text. Array.IndexOf compares with Equals, so the boxed
                // loop int matches only a boxed int of the same value, never a string.
                int i = Array.IndexOf(values, n);
                // The even-index check makes sure the match is a field number and not a text slot.
                // For Seg("PV1", 1, 19, 2, "I", 19, "V42"), PV1.2 gets "I", PV1.19 gets "V42" and
                // the other seventeen fields are empty. Escaping keeps values like "O'Hara" or
                // "^~\&" valid inside the XML.
                string v = i >= 0 && i % 2 == 0 ? SecurityElement.Escape((string)values[i + 1]) : "";
                sb.Append("<" + name + "." + n + " type=\"ST\">" + v + "</" + name + "." + n + ">");
            }
            // Concatenating the StringBuilder with a string calls its ToString.
            return sb + "</" + name + ">";
        }

        /// <summary>
        /// The optional rulesText lets a test replace the shared Rules constant while keeping the
        /// same load steps.
        /// </summary>
        static HL7Rules LoadRules(TestDb db, RulesDirection dir, out string path, string rulesText = Rules)
        {
            // The file gets the shipped mapping file's name in a fresh folder of its own, so tests
            // never share or overwrite each other's rules.
            path = Path.Combine(Programs.NewFolder("rules"), "built_in_mapping.HL7KIT");
            File.WriteAllText(path, rulesText);
            // This must precede the HL7Rules constructor and the XML reads, because reading rules
            // checks their tables against the current database.
            DBService.LoadCurrentDBService(db.ConnectionString, db.Provider);
            var rules = new HL7Rules(db.ConnectionString);
            string err = "";
            rules.ReloadRulesFromXML(path, ref err);
            // An empty err means the XML loaded; any message from ReloadRulesFromXML fails the
            // test here with its text shown.
            Assert.Equal("", err);
            // Only the ADTA01 event of the chosen direction is put into Rules; other events stay
            // in the loaded XML until read.
            rules.ReadRulesFromLoadedXML(dir, "ADTA01");
            return rules;
        }

        /// <summary>
        /// The test covers the rules file round trip: events across both directions, rule fields
        /// and comments, deleting a rule, saving and reloading, event lookup by case, the table
        /// check on read, and a missing file.
        /// </summary>
        [Fact]
        public void RulesFileIsLoadedReadByDirectionAndEventAndSavedBack()
        {
            using (var db = new TestDb("SQLite"))
            {
                string path;
                HL7Rules rules = LoadRules(db, RulesDirection.Inbound, out path);
                // Events holds every event of both directions in document order with its Enabled
                // flag, not only the one that was read.
                Assert.Equal(new[] { "Inbound ADTA01 True", "Inbound ADTA08 False", "Outbound ADTA01 True" },
                    rules.Events.Select(e => e.Direction + " " + e.EventType + " " + e.Enabled).ToArray());
                // Reloading the events must not add to the list; the count stays at the three
                // declared events.
                rules.ReloadEvents();
                Assert.Equal(3, rules.Events.Count);
                // Rules keep file order. Component is -1 where the attribute is absent, so PID.5
                // has components 1 and 2 while PV1.19 and PID.7 show -1.
                Assert.Equal(new[] { "PV1.19 -1 VISIT.visit_number", "PID.5 1 PATIENT.last_name", "PID.5 2 PATIENT.first_name", "PID.7 -1 PATIENT.birth_date" },
                    rules.Rules.Select(r => r.MessageField + " " + r.Component + " " + r.TableName + "." + r.TableField).ToArray());
                // The text inside a Rule element becomes its Comment.
                Assert.Equal("family name", rules.Rules[1].Comment);
                // Used tables are listed once each in first-use order, so VISIT, whose rule comes
                // first, precedes PATIENT.
                Assert.Equal(new[] { "VISIT", "PATIENT" }, rules.UsedTablesNames.ToArray());
                Assert.Empty(rules.OpenedFiles); // the message file is missing

                // Removing birth_date leaves three inbound rules, and the reload below checks that
                // only three come back.
                rules.DeleteRule(rules.Rules[3]);
                rules.SaveRulesToLoadedXML(RulesDirection.Inbound, "ADTA01");
                // Saving to a new file beside the original, rather than over it, lets the original
                // path serve the missing-file check at the end.
                string saved = Path.Combine(Path.GetDirectoryName(path), "saved.HL7KIT");
                rules.SaveToFile(saved);

                var again = new HL7Rules(db.ConnectionString);
                string err = "";
                again.ReloadRulesFromXML(saved, ref err);
                // The lower-case event name still finds ADTA01, so the event lookup ignores case.
                again.ReadRulesFromLoadedXML(RulesDirection.Inbound, "adta01");
                // Repetition and SubComponent were never set in the XML and come back as -1, the
                // same default Component has.
                Assert.Equal(new[] { "PV1.19 -1 -1 -1", "PID.5 1 -1 -1", "PID.5 2 -1 -1" },
                    again.Rules.Select(r => r.MessageField + " " + r.Component + " " + r.Repetition + " " + r.SubComponent).ToArray());
                Assert.Equal("family name", again.Rules[1].Comment);
                again.ReadRulesFromLoadedXML(RulesDirection.Outbound, "ADTA01");
                // Outbound events carry the start table and field from which a built message
                // begins.
                Assert.Equal("PATIENT.id", again.StartTable + "." + again.StartField);
                // All five outbound rules load, including the **CONSTANT** one whose TblField
                // holds a literal value.
                Assert.Equal(5, again.Rules.Count);

                // ADTA08 is disabled, yet reading it still checks its tables against the database,
                // and the unknown table NOPE raises a plain Exception.
                var ex = Assert.Throws<Exception>(() => again.ReadRulesFromLoadedXML(RulesDirection.Inbound, "ADTA08"));
                Assert.Contains("Table NOPE not found", ex.Message);
                // err still holds the empty text from the earlier reload, so any text found in it
                // here comes from this call.
                again.ReloadRulesFromXML(path + ".missing", ref err);
                Assert.Contains("does not exist", err);
            }
        }

        /// <summary>
        /// Runs on both SQLite and MySQL because the SQL for quoting, dates and getting inserted
        /// ids differs between providers.
        /// </summary>
        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void InboundMessageFillsParentAndChildInOneTransaction(string provider)
        {
            using (var db = new TestDb(provider))
            {
                // A row already present means the patient inserted from the message does not get
                // the table's first id, so the patient_id check on VISIT depends on the id of the
                // row actually inserted.
                db.Execute("INSERT INTO PATIENT (last_name) VALUES ('Other')");
                string path;
                HL7Rules rules = LoadRules(db, RulesDirection.Inbound, out path);
                // The message has MSH with its encoding characters and type, PID with id, a
                // two-component name carrying an apostrophe, and birth date, and PV1 with class
                // and visit number.
                string xml = "<HL7>" + Seg("MSH", 2, 12, 2, "^~\\&", 3, "RIS", 9, "ADT^A01") + Seg("PID", 1, 7, 3, "123", 5, "O'Hara^John", 7, "19800102")
                    + Seg("PV1", 1, 19, 2, "I", 19, "V42") + "</HL7>";
                string err = "";

                // With the second argument true, nothing written is kept: PATIENT still holds only
                // the seeded row and VISIT stays empty.
                Assert.True(rules.ProceedMessage(xml, true, "MSH|...", "ADTA01", "\r", false, ref err), err);
                Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PATIENT")));
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM VISIT")));

                // With false the rows are kept, the PATIENT parent first and then VISIT, which
                // receives the new patient's id.
                Assert.True(rules.ProceedMessage(xml, false, "MSH|...", "ADTA01", "\r", false, ref err), err);
                long id = Convert.ToInt64(db.Scalar("SELECT MAX(id) FROM PATIENT"));
                // O'Hara survives quoting, the two PID.5 components split into last and first
                // name, and 19800102 is stored as the date 1980-01-02.
                Assert.Equal("O'Hara|John|1980-01-02", db.Scalar("SELECT last_name FROM PATIENT ORDER BY id DESC LIMIT 1") + "|" +
                    db.Scalar("SELECT first_name FROM PATIENT ORDER BY id DESC LIMIT 1") + "|" +
                    Convert.ToDateTime(db.Scalar("SELECT birth_date FROM PATIENT ORDER BY id DESC LIMIT 1")).ToString("yyyy-MM-dd"));
                // VISIT.patient_id links to the patient just inserted, which is found as MAX(id).
                Assert.Equal(id + "|V42", db.Scalar("SELECT patient_id FROM VISIT") + "|" + db.Scalar("SELECT visit_number FROM VISIT"));

                // a failing insert of the child rolls the parent back
                db.Execute("DROP TABLE VISIT");
                // Without the VISIT table the child insert fails, the call returns false and err
                // names the failing statement.
                Assert.False(rules.ProceedMessage(xml, false, "MSH|...", "ADTA01", "\r", false, ref err));
                Assert.Contains("INSERT INTO VISIT", err);
                // Two patients remain, the seeded one and the one from the earlier run, so the
                // parent row inserted in this failed run was rolled back.
                Assert.Equal(2L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PATIENT")));
            }
        }

        /// <summary>
        /// The test builds an outbound ADT^A01 on both providers from a PATIENT start row, its
        /// linked VISIT and a constant, and checks the failure when the start id is absent.
        /// </summary>
        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void OutboundMessageIsBuiltFromTheStartRowItsChildrenAndConstants(string provider)
        {
            // Binary columns left null in both rows check that building a message does not stop on
            // a null value it does not map.
            using (var db = new TestDb(provider))
            {
                // binary columns left null, in the start row and in the linked row
                db.Execute("ALTER TABLE PATIENT ADD photo varbinary(100); ALTER TABLE VISIT ADD scan varbinary(100)");
                db.Execute("INSERT INTO PATIENT (last_name, first_name, birth_date) VALUES ('Doe', 'John', '1980-01-02 13:05:00')");
                // The id of the row just inserted is the start value passed to BuildMessage.
                long id = Convert.ToInt64(db.Scalar("SELECT MAX(id) FROM PATIENT"));
                db.Execute("INSERT INTO VISIT (patient_id, visit_number) SELECT MAX(id), 'V42' FROM PATIENT");
                string path;
                HL7Rules rules = LoadRules(db, RulesDirection.Outbound, out path);
                // The skeleton lists the segments in output order. EVN has no rules and produces
                // no line, as the expected text shows.
                string skeleton = "<HL7>" + Seg("MSH", 2, 14) + Seg("EVN", 1, 2) + Seg("PID", 1, 7) + Seg("PV1", 1, 19) + "</HL7>";
                // The configuration supplies the MSH header values: encoding characters, sending
                // and receiving application and facility, event, control id, processing id and
                // version.
                var conf = new ExecuteConfiguration("^~\\&", "APP", "FAC", "RAPP", "RFAC", "", "ADTA01", "42", "P", "2.5", "", "");
                string text = "", err = "";

                // BuildMessage fills text from the PATIENT row with the given id and the VISIT
                // rows linked to it.
                Assert.True(rules.BuildMessage(id, skeleton, "\r", ref text, conf, ref err), err);
                // The regex swaps the MSH-7 timestamp, 14 digits and 3 fraction digits, for TS, so
                // the expected text does not depend on the clock. The birth date is rendered with
                // seconds and milliseconds, 19800102130500.000, and PV1-2 is the constant I.
                Assert.Equal("MSH|^~\\&|APP|FAC|RAPP|RFAC|TS||ADT^A01|42|P|25|||\r" +
                             "PID|||||Doe^John||19800102130500.000|\r" +
                             "PV1||I|||||||||||||||||V42|\r", Regex.Replace(text, @"\|\d{14}\.\d{3}\|\|ADT", "|TS||ADT"));

                err = "";
                // No PATIENT row has id + 1, so there is nothing to start from and the call fails.
                Assert.False(rules.BuildMessage(id + 1, skeleton, "\r", ref text, conf, ref err));
                Assert.Contains("Output data was not found", err);
            }
        }

        /// <summary>
        /// The test checks that rules sharing an alias repeat the segment inside that alias element
        /// once per child row, and that two components combine into one field.
        /// </summary>
        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void OutboundFieldComposedFromEachChildRowFillsASegmentOfItsAlias(string provider)
        {
            using (var db = new TestDb(provider))
            {
                db.Execute("INSERT INTO PATIENT (last_name) VALUES ('Doe')");
                long id = Convert.ToInt64(db.Scalar("SELECT MAX(id) FROM PATIENT"));
                // Two visits for one patient, in a fresh database, which give VISIT ids 1 and 2 as
                // the expected components show.
                db.Execute("INSERT INTO VISIT (patient_id, visit_number) VALUES (" + id + ", 'V1'), (" + id + ", 'V2')");
                string path;
                // The inbound section is empty, and the PR1 rules carry MsgAlias PROCEDURE, which
                // names the element that wraps PR1 in the skeleton.
                HL7Rules rules = LoadRules(db, RulesDirection.Outbound, out path, @"<RULES><Inbound /><Outbound><ADTA01 Enabled=""true"" StartTable=""PATIENT"" StartField=""id"">
  <Rule MsgAlias="""" MsgSegment=""PID"" MsgField=""PID.5"" SeqNum=""5"" TblName=""PATIENT"" TblField=""last_name"" />
  <Rule MsgAlias=""PROCEDURE"" MsgSegment=""PR1"" MsgField=""PR1.3"" SeqNum=""3"" Component=""1"" TblName=""VISIT"" TblField=""visit_number"" />
  <Rule MsgAlias=""PROCEDURE"" MsgSegment=""PR1"" MsgField=""PR1.3"" SeqNum=""3"" Component=""2"" TblName=""VISIT"" TblField=""id"" />
 </ADTA01></Outbound></RULES>");
                string skeleton = "<HL7>" + Seg("MSH", 2, 14) + Seg("PID", 1, 5) + "<PROCEDURE>" + Seg("PR1", 1, 3) + "</PROCEDURE></HL7>";
                var conf = new ExecuteConfiguration("^~\\&", "APP", "FAC", "RAPP", "RFAC", "", "ADTA01", "42", "P", "2.5", "", "");
                string text = "", err = "";

                Assert.True(rules.BuildMessage(id, skeleton, "\r", ref text, conf, ref err), err);
                // Each VISIT row yields its own PR1 line with visit_number^id. PID-5 has no
                // component and holds just the last name.
                Assert.EndsWith("PID|||||Doe|\rPR1|||V1^1|\rPR1|||V2^2|\r", text);
            }
        }

        /// <summary>
        /// The helper builds a one-row DataTable with the schema columns that TableColumn reads:
        /// name, data type, nullable YES and no maximum length. The second constructor argument is
        /// passed as null.
        /// </summary>
        static TableColumn Column(string name, string type)
        {
            var dt = new DataTable();
            foreach (string c in new[] { "COLUMN_NAME", "DATA_TYPE", "IS_NULLABLE", "CHARACTER_MAXIMUM_LENGTH" })
                dt.Columns.Add(c);
            return new TableColumn(dt.Rows.Add(name, type, "YES", DBNull.Value), null);
        }

        /// <summary>
        /// The test checks how ProceedTableColumn quotes a value assigned through
        /// ColumnValueForInboundMessage, depending on the column's data type.
        /// </summary>
        [Fact]
        public void ColumnValuesAreQuotedByTheirDataType()
        {
            var text = new ProceedTableColumn(Column("a", "varchar"));
            text.ColumnValueForInboundMessage = "O'Hara";
            // Text types are wrapped in single quotes, and inner quotes are doubled.
            Assert.Equal("'O''Hara'", text.ColumnValueForInboundMessage);
            var empty = new ProceedTableColumn(Column("a", "nchar"));
            // An unset text column reads back as an empty quoted string.
            Assert.Equal("''", empty.ColumnValueForInboundMessage);
            var number = new ProceedTableColumn(Column("a", "int"));
            number.ColumnValueForInboundMessage = "42";
            // Numeric types are returned without quotes.
            Assert.Equal("42", number.ColumnValueForInboundMessage);
            var date = new ProceedTableColumn(Column("a", "datetime"));
            date.ColumnValueForInboundMessage = "'1980-01-02 00:00:00'";
            // A datetime value that is already quoted is returned as given, with no second pair of
            // quotes.
            Assert.Equal("'1980-01-02 00:00:00'", date.ColumnValueForInboundMessage);
            var other = new ProceedTableColumn(Column("a", "enum"));
            other.ColumnValueForInboundMessage = "it's";
            // For a type not listed, here enum, the value is wrapped in single quotes and its
            // apostrophe is replaced by a double quote.
            Assert.Equal("'it\"s'", other.ColumnValueForInboundMessage);
        }

        /// <summary>
        /// Date SQL is checked per dialect without a database, and ProceedTableRow's date
        /// conversion is checked in both directions.
        /// </summary>
        [Fact]
        public void DatesAreBuiltInEachDialectFromMessageAndDatabaseText()
        {
            // GetUninitializedObject creates the service without running its constructor, so no
            // connection is opened. The arguments are day, month, year, hour, minute and second;
            // an empty second leaves the seconds out of the MSSQL text.
            Assert.Equal("convert(DATETIME,'2/1/1980 13:5',103)",
                ((MSSQLDBService)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MSSQLDBService))).BuildDateToSQLFromValues("2", "1", "1980", "13", "5", ""));
            // MySQL gets the same parts as STR_TO_DATE with a day/month/year format, here
            // including seconds.
            Assert.Equal("STR_TO_DATE('2/1/1980 13:5:7', '%d/%m/%Y %H:%i:%s')",
                ((MySQLDBService)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MySQLDBService))).BuildDateToSQLFromValues("2", "1", "1980", "13", "5", "7"));

            // The SQLite service is made current only for its dialect. The database file does not
            // exist, and the third argument is false.
            DBService.LoadCurrentDBService("Data Source=/nonexistent/x.db; Version=3;", "SQLite", false);
            var row = new ProceedTableRow(new[] { Column("d", "datetime"), Column("day", "date") }.ToList());
            // HL7 dates of varied length: date, date with hour and minute, date with hour only,
            // year and month, year, a seven-character form, "0" and empty.
            string[] inbound = { "19800102", "198001021305", "1980010213", "198001", "1980", "1980012", "0", "" };
            // Missing parts default to the first month or day and to zero time, so "198001"
            // becomes '1980-01-01 00:00:00'. "0" and empty give an empty value.
            Assert.Equal(new[] { "'1980-01-02 00:00:00'", "'1980-01-02 13:05:00'", "'1980-01-02 13:00:00'", "'1980-01-01 00:00:00'", "'1980-01-01 00:00:00'", "'1980-01-02 00:00:00'", "", "" },
                inbound.Select(v => { row.SetFieldValue("d", v, RulesDirection.Inbound, false); return row.ProceededColumns[0].ColumnValue; }).ToArray());

            // Outbound values enter as the DateTime's text in the current culture and leave in HL7
            // form.
            row.SetFieldValue("d", new DateTime(1980, 1, 2, 13, 5, 7).ToString(), RulesDirection.Outbound, false);
            row.SetFieldValue("day", new DateTime(1980, 1, 2).ToString(), RulesDirection.Outbound, false);
            // A datetime column gets yyyyMMddHHmmss.fff and a date column only yyyyMMdd.
            Assert.Equal("19800102130507.000|19800102", row.GetFieldValue("d") + "|" + row.GetFieldValue("day"));
        }
    }
}
