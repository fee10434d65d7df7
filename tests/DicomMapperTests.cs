/*
 * Tests the DICOM mapper on DICOM files that dump2dcm, which must be on the PATH, builds from
 * two-tag text dumps. Prepare writes one CT definition and its inbound rules, fills DICOM_FILES
 * and sets dicom_mapper_last_id. DICOMMapping then reads files after that id in packets, maps a
 * matching file's patient name into PATIENT and records a state per file. Further tests cover a
 * bad definitions folder or files table, saving definitions back to the folder they came from, and
 * the service running the mapper on its own.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;
using DICOMMapperLib;
using HL7MAPPING;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>The DICOM mapper on the shipped DICOMMapper.exe.config, files made with dcmtk's dump2dcm.</summary>
    [Collection("DB")]
    public class DicomMapperTests
    {
        /// <summary>
        /// The definition matches files whose Modality is CT, so the MR file fits none. Its rules
        /// map components 1 and 2 of PatientName, DOE^JOHN, to last_name and first_name.
        /// </summary>
        const string Definitions = @"<r><Definition><ID>DICOMDefinition_1</ID><Name>CT</Name><PathToSource/>
 <Fields><Field><Tag>Modality</Tag><Value>CT</Value></Field></Fields></Definition></r>";

        // the inbound rules of that definition, as the mapping editor writes them into the rules file
        const string DefinitionRules = @"<DICOMDefinition_1 Enabled=""true"">
  <Rule MsgAlias="""" MsgSegment="""" MsgField=""PatientName"" SeqNum=""1048592"" Component=""1"" TblName=""PATIENT"" TblField=""last_name"" />
  <Rule MsgAlias="""" MsgSegment="""" MsgField=""PatientName"" SeqNum=""1048592"" Component=""2"" TblName=""PATIENT"" TblField=""first_name"" />
 </DICOMDefinition_1>";

        static void MakeDicomFile(string dir, string name, string modality)
        {
            File.WriteAllText(Path.Combine(dir, name + ".dump"),
                "(0008,0060) CS [" + modality + "]\n(0010,0010) PN [DOE^JOHN]\n");
            // The dump is converted in its own folder, and a nonzero exit code fails the test.
            using (var p = Process.Start(new ProcessStartInfo("dump2dcm", name + ".dump " + name + ".dcm") { WorkingDirectory = dir, UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Sets up the mapper's folder (definitions, rules, DICOM files) and the files table:
        /// 1 new but not after the last id (1), 2 a CT file, 3 an MR file that no definition fits,
        /// 4 a missing file, 5 a CT file already mapped.
        /// </summary>
        static string Prepare(TestDb db, out string filesRoot)
        {
            string dir = Programs.NewFolder("dicommapper");
            filesRoot = Path.Combine(dir, "DICOMFiles");
            Directory.CreateDirectory(filesRoot);
            MakeDicomFile(filesRoot, "ct", "CT");
            MakeDicomFile(filesRoot, "mr", "MR");
            File.WriteAllText(Path.Combine(dir, "DICOMDefinitions.xml"), Definitions);
            File.WriteAllText(Path.Combine(dir, "built_in_mapping.HL7KIT"), "<RULES><Inbound>" + DefinitionRules + "</Inbound><Outbound /></RULES>");

            // This runs the provider's DICOM_FILES script from the bin sql folder before the rows
            // below are inserted.
            db.Execute(File.ReadAllText(Path.Combine(Programs.Bin, "sql", db.Provider == "SQLite" ? "DICOM_FILES.sqlite.sql" : "DICOM_FILES.mariadb.sql")));
            db.Execute("INSERT INTO DICOM_FILES (file_id, rel_path, state) VALUES (1, 'ct.dcm', 0), (2, 'ct.dcm', 0), (3, 'mr.dcm', 0), (4, 'gone.dcm', 0), (5, 'ct.dcm', 1);"
                + "INSERT INTO CONFIGURATION (`Key`, `Value`, Description) VALUES ('dicom_mapper_last_id', '1', '')");
            return dir;
        }

        static void AssertMapped(TestDb db)
        {
            // Expected states by file id: file 1 is not after last id 1 and stays 0, file 2 is
            // mapped to 1, and files 3 (no definition) and 4 (missing) get 2. File 5 stays 1 and
            // is not read, so the last id ends at 4, and only file 2 adds a PATIENT row.
            Assert.Equal("0,1,2,2,1", db.Scalar("SELECT group_concat(state ORDER BY file_id) FROM DICOM_FILES"));
            Assert.Equal("4", db.Scalar("SELECT `Value` FROM CONFIGURATION WHERE `Key` = 'dicom_mapper_last_id'"));
            Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PATIENT")));
            Assert.Equal("DOE JOHN", db.Scalar("SELECT CONCAT_WS(' ', last_name, first_name) FROM PATIENT"));
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void NewFilesAfterTheLastIdAreMappedByTheirDefinitionInPacketsAndMarked(string provider)
        {
            using (var db = new TestDb(provider))
            {
                string filesRoot;
                string dir = Prepare(db, out filesRoot);
                Configuration cfg = ConfigurationManager.OpenExeConfiguration(Path.Combine(Programs.Bin, "DICOMMapper.exe"));
                cfg.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = db.ConnectionString;
                cfg.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = provider;
                cfg.AppSettings.Settings["DICOMFilesRoot"].Value = filesRoot;
                // With a packet size of 2, the first pass takes files 2 and 3, the second takes
                // file 4, and the third finds nothing and returns false.
                cfg.AppSettings.Settings["PacketSize"].Value = "2";

                var mapper = new DICOMMapping(cfg, dir);
                Assert.True(mapper.ProccessPortions());  // files 2 and 3
                // After one pass, file 4 is still 0 and waits for the next packet.
                Assert.Equal("0,1,2,0,1", db.Scalar("SELECT group_concat(state ORDER BY file_id) FROM DICOM_FILES"));
                Assert.True(mapper.ProccessPortions());  // file 4
                Assert.False(mapper.ProccessPortions());
                AssertMapped(db);
                mapper.OnMapperStop();
            }
        }

        [Fact]
        public void AMissingDefinitionsFileStopsTheMapperFromStartingAndADatabaseErrorEndsAPass()
        {
            using (var db = new TestDb("SQLite"))
            {
                string filesRoot;
                string dir = Prepare(db, out filesRoot);
                Configuration cfg = ConfigurationManager.OpenExeConfiguration(Path.Combine(Programs.Bin, "DICOMMapper.exe"));
                cfg.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = db.ConnectionString;
                // A definitions folder that does not exist makes the constructor throw. With the
                // empty value set next, construction succeeds.
                cfg.AppSettings.Settings["DICOMDefinitionsFolder"].Value = "nowhere";
                Assert.Throws<DirectoryNotFoundException>(() => new DICOMMapping(cfg, dir));

                cfg.AppSettings.Settings["DICOMDefinitionsFolder"].Value = "";
                cfg.AppSettings.Settings["DICOMFilesTable"].Value = "NO_SUCH_TABLE";
                // An unknown files table ends the pass with false and maps nothing.
                Assert.False(new DICOMMapping(cfg, dir).ProccessPortions());
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PATIENT")));
            }
        }
    
        [Fact]
        public void DefinitionsLoadedFromAnotherFolderAreSavedBackThere()
        {
            string dir = Programs.NewFolder("definitions"), cwd = Environment.CurrentDirectory;
            File.WriteAllText(Path.Combine(dir, "DICOMDefinitions.xml"), Definitions);
            var handler = new DICOMDefinitionsHandler();
            handler.LoadData(dir);
            handler.StartEdit("DICOMDefinition_1");
            handler.SetDefinitionName("CT study");
            // The current directory changes after loading, so the assert shows that SaveToXML
            // writes to the folder LoadData read. The finally block restores the directory for the
            // other tests.
            Environment.CurrentDirectory = Programs.NewFolder("elsewhere");
            try
            {
                handler.SaveToXML();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            var saved = new XmlDocument();
            saved.Load(Path.Combine(dir, "DICOMDefinitions.xml"));
            Assert.Equal("CT study", saved.SelectSingleNode("//Definition/Name").InnerText);
        }

        [Fact]
        public void TheServiceWithRunDICOMMAppingMapsEachNewFileAndMarksIt()
        {
            // The service runs with inbound and outbound off and DICOM mapping on. The mapper
            // program and its config are copied into the service folder, and the mapper polls
            // every second.
            using (var service = new ServiceTests.Service().Set("InboundEnabled", false).Set("OutboundEnabled", false).Set("RunDICOMMApping", true))
            {
                foreach (string file in new[] { "DICOMMapper.exe", "DICOMMapper.exe.config" })
                    File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(service.Folder, file));
                Configuration mapperConfig = ConfigurationManager.OpenExeConfiguration(Path.Combine(service.Folder, "DICOMMapper.exe"));
                mapperConfig.AppSettings.Settings["OutPollSeconds"].Value = "1";
                mapperConfig.Save();
                string files = Path.Combine(service.Folder, "DICOMFiles");
                Directory.CreateDirectory(files);
                MakeDicomFile(files, "ct", "CT");
                File.WriteAllText(Path.Combine(service.Folder, "DICOMDefinitions.xml"), Definitions);
                string rules = Path.Combine(service.Folder, "built_in_mapping.HL7KIT");
                // The definition's rules are spliced into the Inbound element of the service's
                // existing rules file.
                File.WriteAllText(rules, File.ReadAllText(rules).Replace("<Inbound>", "<Inbound>" + DefinitionRules));
                service.Scalar("INSERT INTO DICOM_FILES (rel_path, state) VALUES ('ct.dcm', 0)");

                service.Start();
                ServiceTests.WaitFor(() => service.Scalar("SELECT state FROM DICOM_FILES WHERE file_id = 1").ToString() == "1", "the first file");
                // This second file is added while the service runs, which shows the mapper keeps
                // polling. It moves the last id to 2 and adds a second PATIENT row.
                service.Scalar("INSERT INTO DICOM_FILES (rel_path, state) VALUES ('ct.dcm', 0)");
                ServiceTests.WaitFor(() => service.Scalar("SELECT state FROM DICOM_FILES WHERE file_id = 2").ToString() == "1", "the second file");
                Assert.Equal("2", service.Scalar("SELECT Value FROM CONFIGURATION WHERE Key = 'dicom_mapper_last_id'"));
                Assert.Equal("DOE JOHN|DOE JOHN", service.Scalar("SELECT group_concat(last_name || ' ' || first_name, '|') FROM PATIENT"));
            }
        }
    }
}
