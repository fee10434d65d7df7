using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using HL7MappingApplication;
using HL7MappingApplication.BL;
using HL7MappingApplication.Components;
using SOLVINIX.LicenseLib;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The outbound, ACK and DICOM jobs of the mapping editor, done in its window through the
    /// controls and handlers that a user's clicks, drops and typing reach, on a copy of the shipped
    /// SQLite database and on a MariaDB database with the same tables.
    /// </summary>
    [Collection("DB")]
    public class EditorJobsOutboundTests
    {
        /// <summary>
        /// A folder like bin/ with the shipped configuration, definitions and mapping, left in the
        /// outbound direction; the database is the shipped one or a MariaDB one with its tables.
        /// </summary>
        sealed class Editor : IDisposable
        {
            public readonly string Folder = Programs.NewFolder("editor_outbound");
            public readonly List<string> Messages = new List<string>();
            readonly TestDb _Db;
            readonly string _Config;

            public Editor(string provider)
            {
                foreach (string file in new[] { "HL7Mapper.exe", "HL7Mapper.exe.config", "HL7Mapper.db", "sample.hl7kit", "msgRules.v25", "segDefs.v25", "DICOMDefinitions.xml", "SQLite.Interop.dll" })
                    File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(Folder, file));
                string config = File.ReadAllText(Path.Combine(Folder, "HL7Mapper.exe.config")).Replace("\"LastDirection\" value=\"0\"", "\"LastDirection\" value=\"1\"");
                if (provider != "SQLite")
                {
                    _Db = new TestDb(provider);
                    _Db.Execute("CREATE TABLE PATIENTS (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, patient_id varchar(20), last_name varchar(50), first_name varchar(50), birth_date varchar(14), sex varchar(1)) ENGINE=InnoDB;" +
                        "CREATE TABLE VISITS (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, patient int, visit_number varchar(20), patient_class varchar(1), FOREIGN KEY (patient) REFERENCES PATIENTS(id)) ENGINE=InnoDB;" +
                        "INSERT INTO PATIENTS (patient_id, last_name, first_name, birth_date, sex) VALUES ('12345', 'DOE', 'JOHN', '19700101', 'M');" +
                        "INSERT INTO VISITS (patient, visit_number, patient_class) VALUES (1, 'V100', 'I');");
                    config = config.Replace("\"Data Source=HL7Mapper.db; Version=3;\" providerName=\"SQLite\"", "\"" + _Db.ConnectionString + "\" providerName=\"mysql\"");
                }
                _Config = config;
            }

            /// <summary>
            /// Opens the main window, runs job once it is shown, then closes it. Each dialog that
            /// opens meanwhile is handed once to answer, outside the timer that finds it (so that the
            /// answer may open dialogs in turn), and closed if still open; the texts of the message
            /// boxes are kept in Messages.
            /// </summary>
            public void Run(Action<MainFrm> job, Action<Form> answer = null)
            {
                Exception failure = null;
                bool shown = false;
                Action<Action> guard = a => { try { a(); } catch (Exception ex) { failure = failure ?? ex; } };
                // each start begins with the shipped settings: on Mono, saving them on exit drops the connection
                File.WriteAllText(Path.Combine(Folder, "HL7Mapper.exe.config"), _Config);
                string cwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Folder;
                // the editor's state is static: each run starts (and leaves it) as a new program does
                Action reset = () =>
                {
                    typeof(AppInfo).TypeInitializer.Invoke(null, null);
                    typeof(MessageHandling).TypeInitializer.Invoke(null, null);
                };
                reset();
                try
                {
                    Program._license = new License();
                    var form = new MainFrm("");
                    var handled = new HashSet<Form>();
                    int ticks = 0;
                    form.Shown += (s, e) => form.BeginInvoke((Action)(() => { shown = true; guard(() => job(form)); form.Close(); }));
                    var timer = new Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && f.IsHandleCreated && handled.Add(f)).ToList())
                        {
                            if (f is MessageForm)
                                Messages.Add(((MessageForm)f).MessageText);
                            f.BeginInvoke((Action)(() =>
                            {
                                if (answer != null && !(f is MessageForm))
                                    guard(() => answer(f));
                                if (!f.IsDisposed)
                                    f.Close();
                            }));
                        }
                        if (++ticks == 600)
                        {
                            failure = failure ?? new TimeoutException("the editor did not close");
                            form.Close();
                        }
                    };
                    timer.Start();
                    Application.Run(form);
                    timer.Stop();
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                    reset();
                }
                if (failure != null)
                    throw new Exception(failure.Message, failure);
                Assert.True(shown, "the window did not open: " + string.Join(" | ", Messages));
            }

            public XmlNode Saved(string xpath)
            {
                var doc = new XmlDocument();
                doc.Load(Path.Combine(Folder, "sample.hl7kit"));
                return doc.SelectSingleNode(xpath);
            }

            public void Dispose()
            {
                if (_Db != null)
                    _Db.Dispose();
            }
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        static void Click(MainFrm form, string menuItem)
        {
            Find<MenuStrip>(form, "mnuMain").Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .First(m => m.Name == menuItem).PerformClick();
        }

        /// <summary>Raises a control's event as the control itself does (OnDragDrop, ...).</summary>
        static void Raise(Control control, string onEvent, EventArgs e)
        {
            control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        /// <summary>Drops data on the control, at the middle of node when one is given.</summary>
        static void Drop(Control target, object data, TreeNode node = null)
        {
            Point p = node == null ? target.PointToScreen(Point.Empty) : target.PointToScreen(new Point(node.Bounds.Left + 4, node.Bounds.Top + node.Bounds.Height / 2));
            Raise(target, "OnDragDrop", new DragEventArgs(new DataObject(data), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
        }

        /// <summary>What a column of the database pane carries when it is dragged.</summary>
        static MessageNodeInfo Column(string table, string column)
        {
            return new MessageNodeInfo(0, 0, 0, "", "", "", "", "", table, column, "", 0, -1, -1, -1, "", "");
        }

        static Label ColumnRow(Control parent, string table, string column)
        {
            return (Label)All(parent).OfType<DBTablePresentation>().First(t => t.TableName == table).Controls.Find(column, false)[0];
        }

        /// <summary>The first node (depth first) whose text starts with text, made visible.</summary>
        static TreeNode Node(TreeView tree, string text)
        {
            Func<TreeNodeCollection, TreeNode> find = null;
            find = nodes => nodes.Cast<TreeNode>().Select(n => n.Text.StartsWith(text) ? n : find(n.Nodes)).FirstOrDefault(n => n != null);
            TreeNode found = find(tree.Nodes);
            found.EnsureVisible();
            return found;
        }

        static List<string> RuleRows(Control parent)
        {
            return All(parent).OfType<OneRulePresentation>().Where(r => r.Rule != null).OrderBy(r => r.Top)
                .Select(r => r.Rule.Segment + "-" + r.Rule.SequenceNum + " " + r.Rule.TableName + "." + r.Rule.TableField).ToList();
        }

        /// <summary>The outbound (and DICOM) pane.</summary>
        static MessageStructure Pane(Control parent)
        {
            return Find<MessageStructure>(parent, "messageStructure");
        }

        static TreeView Structure(Control parent)
        {
            return Find<TreeView>(Pane(parent), "tvStruct");
        }

        static string Preview(MainFrm form)
        {
            return All(Find<MessageTextView>(Pane(form), "messageTextView")).OfType<RichTextBox>().First().Text;
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void PickingAnOutboundEventShowsItsStructureAndRules(string provider)
        {
            using (var editor = new Editor(provider))
            {
                List<string> other = null, back = null;
                editor.Run(form =>
                {
                    ComboBox events = Find<ComboBox>(Pane(form), "cbMsgList");
                    events.SelectedItem = "ORUR01";
                    Assert.Equal("ORUR01", Structure(form).Nodes[0].Text);
                    Assert.Equal("", Find<TextBox>(form, "txtStartTable").Text);
                    other = RuleRows(form);
                    events.SelectedItem = "ADTA01";
                    back = RuleRows(form);
                    Assert.Equal("PATIENTS", Find<TextBox>(form, "txtStartTable").Text);
                    Assert.EndsWith("<- Outbound rules... ", Node(Structure(form), "5. Patient_Name").Text);
                });
                Assert.Empty(other);
                Assert.Equal(new[] { "PID-3 PATIENTS.patient_id", "PID-5 PATIENTS.last_name", "PID-5 PATIENTS.first_name" }, back);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void DroppingAColumnOnAFieldMakesARuleThePreviewUses(string provider)
        {
            using (var editor = new Editor(provider))
            {
                editor.Run(form =>
                {
                    TreeView tree = Structure(form);
                    TreeNode birth = Node(tree, "7. Date_Time_of_Birth");
                    Drop(tree, Column("PATIENTS", "birth_date"), birth);
                    Assert.Contains("PID-7 PATIENTS.birth_date", RuleRows(form));
                    Assert.EndsWith("<- Outbound rule... ", birth.Text);
                    Assert.Contains("|DOE^JOHN||19700101", Preview(form));
                    Click(form, "saveToolStripMenuItem");
                });
                Assert.Equal("birth_date", editor.Saved("//Outbound/ADTA01/Rule[@SeqNum='7']/@TblField").Value);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void DoubleClickOnAFieldMakesAConstantRule(string provider)
        {
            using (var editor = new Editor(provider))
            {
                editor.Run(form =>
                {
                    TreeView tree = Structure(form);
                    TreeNode sex = Node(tree, "8. Administrative_Sex");
                    Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(sex, MouseButtons.Left, 1, 0, 0));
                    Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(sex, MouseButtons.Left, 2, 0, 0));
                    Assert.Contains("PID-8 **CONSTANT**.F", RuleRows(form));
                    Assert.Contains("|DOE^JOHN|||F", Preview(form));
                    Click(form, "saveToolStripMenuItem");
                }, dialog =>
                {
                    Assert.IsType<ConstantForm>(dialog);
                    dialog.Controls.OfType<TextBox>().First().Text = "F";
                    dialog.AcceptButton.PerformClick();
                });
                XmlNode rule = editor.Saved("//Outbound/ADTA01/Rule[@SeqNum='8']");
                Assert.Equal("**CONSTANT**", rule.Attributes["TblName"].Value);
                Assert.Equal("F", rule.Attributes["TblField"].Value);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void DroppingAColumnOnTheStartPointMakesItTheStart(string provider)
        {
            using (var editor = new Editor(provider))
            {
                editor.Run(form =>
                {
                    TextBox start = Find<TextBox>(form, "txtStartTable");
                    Assert.True(start.Visible);
                    Drop(start, Column("PATIENTS", "patient_id"));
                    Assert.Equal("patient_id", Find<TextBox>(form, "txtStartField").Text);
                    // the preview starts from the last row's value
                    Assert.Equal("12345", Find<MaskedTextBox>(Pane(form), "txtxStartPoint").Text.Trim());
                    Assert.Contains("PID|||12345||DOE^JOHN", Preview(form));
                    Click(form, "saveToolStripMenuItem");
                });
                Assert.Equal("patient_id", editor.Saved("//Outbound/ADTA01/@StartField").Value);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void TheStartValueBuildsThePreviewFromTheDatabase(string provider)
        {
            using (var editor = new Editor(provider))
            {
                editor.Run(form =>
                {
                    MaskedTextBox start = Find<MaskedTextBox>(Pane(form), "txtxStartPoint");
                    start.Text = "";
                    Assert.Equal("", Preview(form));
                    start.Text = "1";
                    Assert.Contains("PID|||12345||DOE^JOHN", Preview(form));
                    Assert.Equal(" last_name = DOE", ColumnRow(form, "PATIENTS", "last_name").Text);
                    Assert.Equal("ADTA01", Find<MessageStructureView>(Pane(form), "messageStructureView").Tree.Nodes[0].Text);
                    start.Text = "7";
                    Assert.Contains("Output data was not found", Find<Label>(Pane(form), "lblStartValue").Text);
                    Assert.Equal(" last_name", ColumnRow(form, "PATIENTS", "last_name").Text);
                });
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void OutboundTestBuildsTheMessageOfAStartValue(string provider)
        {
            using (var editor = new Editor(provider))
            {
                string built = null;
                editor.Run(form => Click(form, "testToolStripMenuItem"), dialog =>
                {
                    Assert.IsType<OutboundTestForm>(dialog);
                    dialog.Controls.OfType<TextBox>().First(t => !t.Multiline).Text = "1";
                    dialog.AcceptButton.PerformClick();
                    built = dialog.Controls.OfType<TextBox>().First(t => t.Multiline).Text;
                });
                Assert.StartsWith("MSH|^~\\&|HL7Mapper|", built);
                Assert.Contains("\r\nPID|||12345||DOE^JOHN", built);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void TheResponseAndTheACKMappingOfAnOutboundEventAreSavedAndShown(string provider)
        {
            using (var editor = new Editor(provider))
            {
                editor.Run(form =>
                {
                    Find<CheckBox>(form, "chbResp").Checked = true;
                    Find<ComboBox>(form, "cbEvTypes").SelectedItem = "ORUR01";
                    Find<CheckBox>(form, "chbMapACK").Checked = true;
                    Find<Button>(form, "btnOpenACKMapping").PerformClick();
                    Click(form, "saveToolStripMenuItem");
                }, dialog =>
                {
                    Assert.IsType<ACKMappingForm>(dialog);
                    All(Find<DBStructure>(dialog, "DBStructure")).OfType<ComboBox>().First().SelectedItem = "VISITS";
                    Drop(ColumnRow(dialog, "VISITS", "patient_class"), Node(Structure(dialog), "1. Acknowledgment_Code"));
                    Assert.Equal(new[] { "MSA-1 VISITS.patient_class" }, RuleRows(dialog));
                    Find<Button>(dialog, "btnSave").PerformClick();
                });
                Assert.Equal("ORUR01", editor.Saved("//Outbound/ADTA01/@Response").Value);
                Assert.Equal("patient_class", editor.Saved("//Outbound/ADTA01[@ACKMappingEvent='ACK']/ACK/Rule[@MsgSegment='MSA'][@SeqNum='1']/@TblField").Value);
                editor.Run(form =>
                {
                    Assert.True(Find<CheckBox>(form, "chbResp").Checked);
                    Assert.Equal("ORUR01", Find<ComboBox>(form, "cbEvTypes").SelectedItem);
                    Assert.True(Find<CheckBox>(form, "chbMapACK").Checked);
                });
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        static void MakeDicomFile(string file)
        {
            File.WriteAllText(file + ".dump", "(0008,0060) CS [CT]\n(0010,0010) PN [DOE^JOHN]\n(0010,0020) LO [12345]\n");
            using (var p = Process.Start(new ProcessStartInfo("dump2dcm", "\"" + file + ".dump\" \"" + file + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void TheDICOMDefinitionsEditorMakesADefinitionFromAFile()
        {
            using (var editor = new Editor("SQLite"))
            {
                string sample = Path.Combine(editor.Folder, "ct.dcm");
                MakeDicomFile(sample);
                List<string> structure = null;
                editor.Run(form =>
                {
                    Click(form, "switchSourceStripMenuItem");
                    // no definition yet: no rules, not even the HL7 ones of the direction left
                    Assert.Empty(RuleRows(form));
                    Find<Button>(Pane(form), "btnViewMsgStruct").PerformClick();
                    structure = Structure(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                }, dialog =>
                {
                    if (dialog is EditDICOMDefinitionsForm)
                    {
                        // New opens the file dialog, answered below
                        dialog.Controls.OfType<Button>().First(b => b.Text == "New").PerformClick();
                        TreeView elements = dialog.Controls.OfType<TreeView>().First();
                        Raise(elements, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(Node(elements, "Modality = CT"), MouseButtons.Left, 2, 0, 0));
                        dialog.Controls.OfType<TextBox>().First().Text = "CT study";
                        dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    }
                    else
                    {
                        All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = sample;
                        All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                    }
                });
                Assert.Equal(new[] { "file_id (ID)", "Modality (CS)", "PatientName (PN)", "PatientID (LO)" }, structure);
                var definitions = new XmlDocument();
                definitions.Load(Path.Combine(editor.Folder, "DICOMDefinitions.xml"));
                Assert.Equal("CT study", definitions.SelectSingleNode("//Definition/Name").InnerText);
                Assert.Equal("CT", definitions.SelectSingleNode("//Definition/Fields/Field[Tag='Modality']/Value").InnerText);
                Assert.True(File.Exists(definitions.SelectSingleNode("//Definition/PathToSource").InnerText));
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void DICOMElementsDroppedOnColumnsMakeInboundRules(string provider)
        {
            using (var editor = new Editor(provider))
            {
                string template = Path.Combine(editor.Folder, "DICOMTemplates", "DICOMDefinition_0.dcm");
                Directory.CreateDirectory(Path.GetDirectoryName(template));
                MakeDicomFile(template);
                File.WriteAllText(Path.Combine(editor.Folder, "DICOMDefinitions.xml"), "<DICOMDefinitions><Definition><ID>DICOMDefinition_0</ID><Name>CT study</Name><PathToSource>"
                    + template + "</PathToSource><Fields><Field><Tag>Modality</Tag><Value>CT</Value></Field></Fields></Definition></DICOMDefinitions>");
                editor.Run(form =>
                {
                    Click(form, "switchSourceStripMenuItem");
                    All(Find<DBStructure>(form, "DBStructure")).OfType<ComboBox>().First().SelectedItem = "PATIENTS";
                    Drop(ColumnRow(form, "PATIENTS", "patient_id"), Node(Structure(form), "PatientID (LO)"));
                    Assert.Equal(new[] { "-1048608 PATIENTS.patient_id" }, RuleRows(form));
                    Click(form, "saveToolStripMenuItem");
                });
                XmlNode rule = editor.Saved("//Inbound/DICOMDefinition_0/Rule");
                Assert.Equal("PatientID", rule.Attributes["MsgField"].Value);
                Assert.Equal("patient_id", rule.Attributes["TblField"].Value);
                Assert.True(editor.Messages.Count == 0, string.Join(" | ", editor.Messages));
            }
        }
    }
}
