using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HL7MappingApplication;
using HL7MappingApplication.BL;
using HL7MappingApplication.Components;
using SOLVINIX.LicenseLib;
using Xunit;

namespace HL7Engine.Tests
{
    [CollectionDefinition("Mapping editor", DisableParallelization = true)]
    public class MappingEditorCollection { }

    // The editor reads its files from the working directory, as when started from bin/; each test
    // runs it in a folder with a copy of the shipped configuration, database, mapping and
    // definitions. Its message boxes and the configuration form are closed as they open.
    [Collection("Mapping editor")]
    public class EditorTests
    {
        static string CopyOfBin(string connectionString)
        {
            string dir = Programs.NewFolder("editor");
            foreach (string file in new[] { "HL7Mapper.exe", "HL7Mapper.exe.config", "HL7Mapper.db", "sample.hl7kit", "msgRules.v25", "segDefs.v25", "SQLite.Interop.dll" })
                File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(dir, file));
            if (connectionString != null)
            {
                string config = Path.Combine(dir, "HL7Mapper.exe.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("Data Source=HL7Mapper.db; Version=3;", connectionString));
            }
            return dir;
        }

        /// <summary>Opens the main window in folder, runs check on it once it is shown, closes it;
        /// returns the texts of the message boxes and the names of the other forms that opened.</summary>
        static List<string> RunMainWindow(string folder, Action<MainFrm> check)
        {
            var shown = new List<string>();
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Program._license = new License();
                var form = new MainFrm("");
                bool loaded = false, closing = false;
                int ticks = 0;
                form.Shown += (s, e) => loaded = true;
                var timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        shown.Add(f is MessageForm ? ((MessageForm)f).MessageText : f.GetType().Name);
                        f.Close();
                    }
                    if ((loaded || ++ticks == 100) && !closing)
                    {
                        closing = true;
                        if (loaded)
                            check(form);
                        // Closing may ask to save: it must not run inside this tick, which would
                        // keep the timer from closing that question.
                        form.BeginInvoke((Action)form.Close);
                    }
                };
                timer.Start();
                Application.Run(form);
                timer.Stop();
                Assert.True(loaded);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            return shown;
        }

        [Fact]
        public void TheWindowOpensWithTheRulesOfTheFirstEvent()
        {
            List<string> rules = null, tables = null;
            List<string> shown = RunMainWindow(CopyOfBin(null), form =>
            {
                rules = Descendants(form).OfType<OneRulePresentation>().Where(r => r.Rule != null).OrderBy(r => r.Top)
                    .Select(r => r.Rule.Segment + "-" + r.Rule.SequenceNum + "." + r.Rule.Component + " " + r.Rule.TableName + "." + r.Rule.TableField).ToList();
                tables = Descendants(form).OfType<DBTablePresentation>().Select(t => t.TableName).ToList();
            });
            Assert.True(shown.Count == 0, string.Join(" | ", shown));
            Assert.Equal("ADTA01", AppInfo.CurrentEventType);
            Assert.Equal(new[] { "PID-3.1 PATIENTS.patient_id", "PID-5.1 PATIENTS.last_name", "PID-5.2 PATIENTS.first_name",
                "PID-7.-1 PATIENTS.birth_date", "PID-8.-1 PATIENTS.sex", "PV1-2.-1 VISITS.patient_class", "PV1-19.1 VISITS.visit_number" }, rules);
            Assert.Equal(new[] { "PATIENTS", "VISITS" }, tables);
        }

        [Fact]
        public void ABadConnectionGivesTheConfigurationWarning()
        {
            List<string> shown = RunMainWindow(CopyOfBin("Data Source=missing.db; Version=3;"), form => { });
            Assert.StartsWith("Failed to establish connection to your Data Base.", shown[0]);
            Assert.EndsWith("Please define it in the configuration.", shown[0]);
            Assert.Equal("ConfigurationForm", shown[1]);
        }

        static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }
    }
}
