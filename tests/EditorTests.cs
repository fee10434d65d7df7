using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HL7MappingApplication;
using HL7MappingApplication.BL;
using HL7MappingApplication.Components;
using SOLVINIX.LicenseLib;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The mapping editor's window, opened as its Program opens it without a licence, in a folder
    /// like bin/ (it reads its files from the working directory); its jobs are done as a user does
    /// them: menus, buttons, text boxes and drops, each dialog answered as it opens. The helpers
    /// here serve all the editor's tests.
    /// </summary>
    [Collection("DB")]
    public class EditorTests
    {
        /// <summary>A test database with the tables of the shipped sample database.</summary>
        internal static TestDb NewDb(string provider)
        {
            var db = new TestDb(provider);
            string id = provider == "SQLite" ? "id INTEGER PRIMARY KEY AUTOINCREMENT" : "id int NOT NULL AUTO_INCREMENT PRIMARY KEY";
            db.Execute("CREATE TABLE PATIENTS(" + id + ", patient_id varchar(20), last_name varchar(50), first_name varchar(50), birth_date varchar(14), sex varchar(1));" +
                "CREATE TABLE VISITS(" + id + ", patient INTEGER, visit_number varchar(20), patient_class varchar(1), FOREIGN KEY (patient) REFERENCES PATIENTS(id));");
            return db;
        }

        /// <summary>A folder with the editor's files from bin/; the configuration points at
        /// db (null: the shipped database).</summary>
        internal static string Folder(TestDb db = null)
        {
            string dir = Programs.NewFolder("editor");
            foreach (string file in new[] { "HL7Mapper.exe", "HL7Mapper.exe.config", "HL7Mapper.db", "sample.hl7kit", "sample.hl7", "msgRules.v25", "segDefs.v25", "DICOMDefinitions.xml", "SQLite.Interop.dll" })
                File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(dir, file));
            if (db != null)
            {
                string config = Path.Combine(dir, "HL7Mapper.exe.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("Data Source=HL7Mapper.db; Version=3;", db.ConnectionString)
                    .Replace("providerName=\"SQLite\"", "providerName=\"" + db.Provider + "\""));
            }
            return dir;
        }

        /// <summary>
        /// Opens the main window in folder and, once it is shown, runs job on it, then closes it.
        /// Each other form that opens is given the next answer: a path for a file dialog, a
        /// DialogResult for a message, an Action for any form (the form closes after it); with no
        /// answer left it is closed.
        /// Returns the texts of the messages and the titles of the other forms.
        /// </summary>
        internal static List<string> Run(string folder, Action<MainFrm> job, params object[] answers)
        {
            var shown = new List<string>();
            var queue = new Queue<object>(answers);
            var seen = new HashSet<Form>();
            Exception failure = null;
            bool loaded = false;
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            // the editor's state is static: each run starts as a new program does
            typeof(AppInfo).TypeInitializer.Invoke(null, null);
            typeof(MessageHandling).TypeInitializer.Invoke(null, null);
            try
            {
                Program._license = new License();
                // the message Program gives without a licence
                var form = new MainFrm("License doesn't exists or not valid");
                int ticks = 0;
                // runs an action, keeps its failure and closes the form
                Action<Action, Form> Try = (action, f) =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        failure = failure ?? ex;
                    }
                    if (!f.IsDisposed)
                        f.Close();
                };
                // The job runs outside the timer's tick, so that the tick can answer its dialogs.
                form.Shown += (s, e) => { loaded = true; form.BeginInvoke((Action)(() => Try(() => job(form), form))); };
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // a file dialog shows the same form each time
                    seen.RemoveWhere(f => !f.Visible);
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && seen.Add(f)).ToList())
                    {
                        shown.Add(f is MessageForm ? Descendants(f).OfType<Label>().First().Text : f.Text);
                        object answer = queue.Count > 0 ? queue.Dequeue() : null;
                        try
                        {
                            if (answer is string)
                                ChooseFile(f, (string)answer);
                            else if (answer is DialogResult)
                                f.DialogResult = (DialogResult)answer;
                            else if (answer is Action<Form>)
                                f.BeginInvoke((Action)(() => Try(() => ((Action<Form>)answer)(f), f)));
                            else
                                f.Close();
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                            f.Close();
                        }
                    }
                    // a dialog, or a window that does not open, left a minute fails the test
                    if (++ticks % 300 == 0)
                    {
                        failure = failure ?? new TimeoutException("a dialog stayed open");
                        seen.ToList().ForEach(f => f.Close());
                        if (!loaded)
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
            }
            if (failure != null)
                throw new Exception("In the window: " + failure.Message + "\r\nShown: " + string.Join(" | ", shown), failure);
            Assert.True(loaded, "the window did not open: " + string.Join(" | ", shown));
            return shown;
        }

        /// <summary>Types the path into a file dialog and presses its Open or Save button.</summary>
        static void ChooseFile(Form dialog, string path)
        {
            Descendants(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ((Button)dialog.AcceptButton).PerformClick();
        }

        internal static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>Clicks a menu item by its path of texts, such as "File", "Save As".</summary>
        internal static void Menu(Form form, params string[] path)
        {
            ToolStripItemCollection items = Descendants(form).OfType<MenuStrip>().First().Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text.Trim() == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        /// <summary>The control of that text.</summary>
        internal static T Find<T>(Control parent, string text) where T : Control
        {
            return Descendants(parent).OfType<T>().First(c => c.Text == text);
        }

        /// <summary>The control of that name.</summary>
        internal static T Named<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        internal static List<string> Rules(Control parent)
        {
            return Descendants(parent).OfType<OneRulePresentation>().Where(r => r.Rule != null).OrderBy(r => r.Top)
                .Select(r => r.Rule.Segment + "-" + r.Rule.SequenceNum + "." + r.Rule.Component + " " + r.Rule.TableName + "." + r.Rule.TableField).ToList();
        }

        /// <summary>The row of a column of the database pane.</summary>
        internal static Label Column(Control parent, string table, string column)
        {
            return (Label)Descendants(parent).OfType<DBTablePresentation>().First(t => t.TableName == table).Controls.Find(column, false)[0];
        }

        /// <summary>The first node (depth first) whose text starts with text, made visible.</summary>
        internal static TreeNode Node(TreeView tree, string text)
        {
            Func<TreeNodeCollection, TreeNode> find = null;
            find = nodes => nodes.Cast<TreeNode>().Select(n => n.Text.StartsWith(text) ? n : find(n.Nodes)).FirstOrDefault(n => n != null);
            TreeNode found = find(tree.Nodes);
            found.EnsureVisible();
            return found;
        }

        /// <summary>Raises an event of a control (such as OnClick) as the user's action does.</summary>
        internal static void Raise(Control target, string method, EventArgs e)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
        }

        /// <summary>Drops data on a control as a drag and drop ending there does, at the middle of
        /// node when one is given.</summary>
        internal static void Drop(Control target, object data, TreeNode node = null)
        {
            System.Drawing.Point p = target.PointToScreen(node == null ? System.Drawing.Point.Empty : new System.Drawing.Point(node.Bounds.Left + 4, node.Bounds.Top + node.Bounds.Height / 2));
            Raise(target, "OnDragDrop", new DragEventArgs(new DataObject(data), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
        }

        [Fact]
        public void TheWindowOpensWithTheRulesOfTheFirstEvent()
        {
            List<string> rules = null, tables = null;
            List<string> shown = Run(Folder(), form =>
            {
                rules = Rules(form);
                tables = Descendants(form).OfType<DBTablePresentation>().Select(t => t.TableName).ToList();
            });
            Assert.Empty(shown);
            Assert.Equal("ADTA01", AppInfo.CurrentEventType);
            Assert.Equal(new[] { "PID-3.1 PATIENTS.patient_id", "PID-5.1 PATIENTS.last_name", "PID-5.2 PATIENTS.first_name",
                "PID-7.-1 PATIENTS.birth_date", "PID-8.-1 PATIENTS.sex", "PV1-2.-1 VISITS.patient_class", "PV1-19.1 VISITS.visit_number" }, rules);
            Assert.Equal(new[] { "PATIENTS", "VISITS" }, tables);
        }

        [Fact]
        public void ABadConnectionGivesTheConfigurationWarning()
        {
            string folder = Folder(), config = Path.Combine(folder, "HL7Mapper.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("HL7Mapper.db;", "missing.db;"));
            List<string> shown = Run(folder, form => { });
            Assert.StartsWith("Failed to establish connection to your Data Base.", shown[0]);
            Assert.EndsWith("Please define it in the configuration.", shown[0]);
            Assert.Equal("HL7 Mapping configuration", shown[1]);
        }
    }
}
