/*
 * Drives the mapping editor's MainFrm for its inbound jobs through the EditorTests helpers. Run
 * takes a folder from Folder and runs the action on the editor window. The answers after the
 * action go, in order, to the dialogs it opens, and the returned list holds the title or text each
 * dialog showed. The tests then inspect controls, AppInfo state, the saved mapping and config
 * files and, for the theories, a new SQLite or mysql database from NewDb. The last test hands a
 * mapping saved here to the service from ServiceTests and waits for the row it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonControls;
using HL7MAPPING;
using HL7MappingApplication;
using HL7MappingApplication.BL;
using HL7MappingApplication.Components;
using Xunit;
using static HL7Engine.Tests.EditorTests;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The inbound jobs of the mapping editor, done in its window as a user does them: menus,
    /// buttons, text boxes and drops, each dialog answered as it opens.
    /// </summary>
    [Collection("DB")]
    public class EditorJobsInboundTests
    {
        /// <summary>The event type structure of the inbound pane.</summary>
        static TreeView EventTree(MainFrm form)
        {
            // Picks the tree whose first root is the current event type but which is not the
            // opened message's own tree, since that one sits in a MessageStructureView. First
            // throws if no such tree has been built.
            return Descendants(form).OfType<TreeView>().First(t => !(t.Parent is MessageStructureView) && t.Nodes.Count > 0 && t.Nodes[0].Text == AppInfo.CurrentEventType);
        }

        [Fact]
        public void AnOpenedMessageShowsItsTextTreeEventStructureAndValidity()
        {
            string folder = Folder();
            string text = null, validity = null;
            List<string> tree = null, events = null;
            List<string> shown = Run(folder, form =>
            {
                // Open message shows a file dialog titled "Select HL7 message file", answered by
                // the sample path passed after the action.
                Find<HL7IconButton>(form, "Open message").PerformClick();
                MessageView view = Descendants(form).OfType<MessageView>().First();
                text = Descendants(view).OfType<RichTextBox>().First().Text;
                TreeView messageTree = Descendants(view).OfType<MessageStructureView>().First().Tree;
                // The root's children are the segments of the opened message, so this list is the
                // message's segment order.
                tree = messageTree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                // The event structure comes from the event definition, not the message, so it
                // holds groups such as PROCEDURE that the four-segment message lacks.
                events = EventTree(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                // The status label is found by the word "valid" in its text.
                validity = Descendants(view).OfType<Label>().First(l => l.Text.Contains("valid")).Text;
            }, Path.Combine(folder, "sample.hl7"));
            Assert.Equal(new[] { "Select HL7 message file" }, shown);
            Assert.StartsWith("MSH|^~\\&|RIS|FAC", text);
            Assert.Contains("PV1|1|I", text);
            Assert.Equal(new[] { "MSH", "EVN", "PID", "PV1" }, tree);
            Assert.Contains("PROCEDURE", events);
            Assert.Equal("Message is valid", validity);
        }

        [Fact]
        public void AClickInTheTextPastTheFieldsOfASegmentSelectsNoNode()
        {
            string folder = Folder(), file = Path.Combine(folder, "sample.hl7");
            // EVN has seven fields; the text ends in an eighth, empty one
            File.WriteAllText(file, File.ReadAllText(file).Replace("EVN|A01|20240101120000", "EVN|A01|20240101120000||||||"));
            TreeNode selected = null;
            List<string> shown = Run(folder, form =>
            {
                Find<HL7IconButton>(form, "Open message").PerformClick();
                MessageView view = Descendants(form).OfType<MessageView>().First();
                TreeView messageTree = Descendants(view).OfType<MessageStructureView>().First().Tree;
                RichTextBox box = Descendants(view).OfType<RichTextBox>().First();
                // the whole message was selected, then the caret goes to the end of the EVN line
                messageTree.SelectedNode = messageTree.Nodes[0];
                box.Select(box.GetFirstCharIndexFromLine(1) + box.Lines[1].Length, 0);
                // The mouse-up is raised on the box so that the editor maps the caret position to
                // a node of the message tree.
                Raise(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                selected = messageTree.SelectedNode;
            }, file);
            Assert.Equal(new[] { "Select HL7 message file" }, shown);
            // The root selected just before is cleared rather than kept, because the caret
            // position lies past the fields the tree knows.
            Assert.Null(selected);
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void TheInboundTestOfAFileRollsBackAndOfTheOpenedMessageWritesWithoutRollback(string provider)
        {
            using (TestDb db = NewDb(provider))
            {
                string folder = Folder(db), file = Path.Combine(folder, "sample.hl7");
                object patientsAfterTest = null;
                List<string> shown = Run(folder, form =>
                {
                    // The menu's test runs with the default rollback. Its file dialog takes the
                    // first path and its success message the first OK.
                    Menu(form, "Mapping", "Inbound test");
                    // Counted after the first test and before rollback is turned off, so zero rows
                    // shows that test's writes were rolled back.
                    patientsAfterTest = db.Scalar("SELECT COUNT(*) FROM PATIENTS");
                    // as the configuration form's check box sets it
                    AppInfo.ResetOneSettingValue("RollbackInboundTest", "false");
                    Find<HL7IconButton>(form, "Open message").PerformClick();
                    // The Test button runs the opened message, taking the second path and OK. With
                    // rollback off, its rows stay in the database.
                    Find<HL7IconButton>(form, "Test").PerformClick();
                }, file, DialogResult.OK, file, DialogResult.OK);
                // There are four entries, each test's file dialog title followed by its success
                // message, matching the four answers in order.
                Assert.Equal(new[] { "Select HL7 message file to test", "The test was successful.", "Select HL7 message file", "The test was successful." }, shown);
                Assert.Equal(0L, Convert.ToInt64(patientsAfterTest));
                // Each column is read alone and joined with spaces, so the text lists patient_id,
                // last_name, first_name and sex of the single patient row.
                Assert.Equal("12345 Doe John M", string.Join(" ", new[] { "patient_id", "last_name", "first_name", "sex" }.Select(c => db.Scalar("SELECT " + c + " FROM PATIENTS"))));
                Assert.Equal("V42 I", db.Scalar("SELECT visit_number FROM VISITS") + " " + db.Scalar("SELECT patient_class FROM VISITS"));
                // Both values go through ToString so the two scalars compare whatever type each
                // provider returns. The visit must point at the patient the same test created.
                Assert.Equal(db.Scalar("SELECT id FROM PATIENTS").ToString(), db.Scalar("SELECT patient FROM VISITS").ToString());
            }
        }

        [Fact]
        public void AFieldDroppedOnAColumnOfAnAddedTableMakesARule()
        {
            List<string> rules = null;
            string node = null;
            Run(Folder(), form =>
            {
                // New empties the mapping, so the drop below makes the only rule.
                Menu(form, "File", "New");
                DBStructure pane = Descendants(form).OfType<DBStructure>().First();
                // Choosing PATIENTS in the pane's first combo box adds that table's columns, which
                // Column then finds by name.
                Descendants(pane).OfType<ComboBox>().First().SelectedItem = "PATIENTS";
                TreeNode field = Node(EventTree(form), "3. Patient_Identifier");
                // Drop moves the event tree node onto the column label, as a drag from the event
                // structure to the database pane does.
                Drop(Column(pane, "PATIENTS", "patient_id"), field);
                rules = Rules(form);
                node = field.Text;
            });
            // A dropped field gives -1 in the place where the sample's rules carry a component
            // number.
            Assert.Equal(new[] { "PID-3.-1 PATIENTS.patient_id" }, rules);
            Assert.Single(AppInfo.CurrentRules.Rules);
            // The dropped node's text gains the inbound rule marker.
            Assert.EndsWith("-> Inbound rule... ", node);
        }

        [Fact]
        public void ARuleIsSelectedEditedAndDeletedInTheList()
        {
            MsgRule edited = null;
            string column = null, title = null;
            bool selected = false;
            List<string> before = null, after = null;
            List<string> shown = Run(Folder(), form =>
            {
                before = Rules(form);
                // The sample mapping has one rule that writes first_name, and this is its row.
                OneRulePresentation row = Descendants(form).OfType<OneRulePresentation>().First(r => r.Rule != null && r.Rule.TableField == "first_name");
                List<TextBox> boxes = Descendants(row).OfType<TextBox>().ToList();
                // Focusing a box of the row selects the row and frames, in the database pane, the
                // column the rule writes.
                boxes[4].Focus();
                selected = row.BackColor == HL7UIDefinitions.SelectedColor;
                // Single also proves that no other column label is framed at the same time.
                column = Descendants(form).OfType<DBTablePresentation>().SelectMany(t => Descendants(t).OfType<Label>())
                    .Single(l => l.BorderStyle == BorderStyle.FixedSingle).Name;
                // Boxes 4, 5 and 6 hold component, repetition and subcomponent. Moving focus back
                // to box 0 lets the edit reach row.Rule, which the later check reads.
                boxes[4].Text = "1";
                boxes[5].Text = "2";
                boxes[6].Text = "3";
                boxes[0].Focus();
                edited = row.Rule;
                // The title is read after the edit, and its trailing asterisk marks unsaved
                // changes.
                title = form.Text;
                // Ticking the row's check box marks it for Delete, whose confirmation takes the
                // Yes answer.
                Descendants(row).OfType<CheckBox>().First().Checked = true;
                Find<HL7IconButton>(form, "  Delete").PerformClick();
                after = Rules(form);
            }, DialogResult.Yes);
            Assert.True(selected);
            Assert.Equal("first_name", column);
            Assert.Equal("1 2 3", edited.Component + " " + edited.Repetition + " " + edited.SubComponent);
            Assert.EndsWith("*", title);
            Assert.Equal("Do you want to delete the selected rules?", shown[0]);
            // The list after deletion is the list before without the first_name rule, in the same
            // order.
            Assert.Equal(before.Where(r => !r.EndsWith("first_name")), after);
            Assert.DoesNotContain(edited, AppInfo.CurrentRules.Rules);
        }

        [Fact]
        public void AMappingFileIsSavedAsOpenedNewAndSavedAndExitAsksToSaveAndKeepsItAsTheLast()
        {
            string folder = Folder(), copy = Path.Combine(folder, "copy.hl7kit");
            var titles = new List<string>();
            List<string> afterNew = null, afterOpen = null;
            bool enabledAfterOpen = true;
            List<string> shown = Run(folder, form =>
            {
                // Unticking Enabled is the change that makes the mapping unsaved. Enabled is
                // stored with the event, as the last check of the file's ADTA01 element shows.
                CheckBox enabled = Find<CheckBox>(Descendants(form).OfType<DBStructure>().First(), "Enabled");
                enabled.Checked = false;
                titles.Add(form.Text);
                // Save As asks for a file and gets copy, and the title then names that file with
                // no asterisk.
                Menu(form, "File", "Save As");
                titles.Add(form.Text);
                // New with nothing changed asks nothing, so no answer is used here.
                Menu(form, "File", "New");
                afterNew = Rules(form);
                titles.Add(form.Text);
                // Open takes the second copy answer and loads the seven rules and the Enabled
                // value that were just saved.
                Menu(form, "File", "Open");
                afterOpen = Rules(form);
                enabledAfterOpen = enabled.Checked;
                enabled.Checked = true;
                // With Enabled ticked, New asks whether to save and No drops the change. Open then
                // uses the third copy answer and again loads Enabled unticked.
                Menu(form, "File", "New");
                Menu(form, "File", "Open");
                enabled.Checked = true;
                // Save writes straight to copy with no dialog, as the list of shown texts bears
                // out.
                Menu(form, "File", "Save");
                titles.Add(form.Text);
                // With copy deleted, the file checked at the end can only be the one written by
                // Exit's Yes, holding Enabled false.
                File.Delete(copy);
                enabled.Checked = false;
                Menu(form, "File", "Exit");
            }, copy, copy, DialogResult.No, copy, DialogResult.Yes);
            // The two spaces before the dash are part of the title text.
            Assert.Equal(new[] { "HL7 Mapping  - sample.hl7kit*", "HL7 Mapping  - " + copy, "HL7 Mapping", "HL7 Mapping  - " + copy }, titles);
            Assert.Equal(new[] { "Select / create XML file to save mapping", "Select mapping XML file", "The mapping has changed. Do you want to save it?",
                "Select mapping XML file", "The mapping has changed. Do you want to save it?" }, shown);
            Assert.Empty(afterNew);
            Assert.Equal(7, afterOpen.Count);
            Assert.False(enabledAfterOpen);
            // The config file records the last mapping path and the direction the editor was left
            // in, and it keeps the SQLite connection.
            string config = File.ReadAllText(Path.Combine(folder, "HL7Mapper.exe.config"));
            Assert.Contains("<add key=\"LastXMLPath\" value=\"" + copy + "\" />", config);
            Assert.Contains("<add key=\"LastDirection\" value=\"0\" />", config);
            Assert.Contains("connectionString=\"Data Source=HL7Mapper.db; Version=3;\"", config);
            Assert.Contains("<ADTA01 Enabled=\"false\"", File.ReadAllText(copy));
        }

        [Fact]
        public void AMappingThatCannotBeWrittenStaysUnsavedAndExitStillAsks()
        {
            string folder = Folder(), file = Path.Combine(folder, "sample.hl7kit");
            string title = null;
            List<string> shown = Run(folder, form =>
            {
                Find<CheckBox>(Descendants(form).OfType<DBStructure>().First(), "Enabled").Checked = false;
                // a folder where the mapping file was cannot be written as a file
                File.Delete(file);
                Directory.CreateDirectory(file);
                // Saving onto the directory fails and offers to save under a new name. The first
                // No keeps the mapping unsaved.
                Menu(form, "File", "Save");
                title = form.Text;
            }, DialogResult.No, DialogResult.No);
            Assert.EndsWith("*", title);
            Assert.EndsWith("Do you want to save mapping as new file?", shown[0]);
            // The second No answers the save question still asked when the editor is left, because
            // the failed save kept the change.
            Assert.Equal(new[] { "The mapping has changed. Do you want to save it?" }, shown.Skip(1));
        }

        [Fact]
        public void SwitchingTheDirectionShowsTheRulesAndPaneOfTheOtherDirection()
        {
            var seen = new List<string>();
            List<string> shown = Run(Folder(), form =>
            {
                // Each snapshot joins four things: the direction, whether the inbound MessageView
                // is visible, whether the outbound MessageStructure pane is visible, and how many
                // rules show.
                Func<string> state = () => AppInfo.CurrentDirection + " " + Descendants(form).OfType<MessageView>().First().Visible + " " +
                    Descendants(form).OfType<MessageStructure>().First().Visible + " " + Rules(form).Count;
                seen.Add(state());
                Menu(form, "Mapping", "Switch to Outbound mapping");
                seen.Add(state());
                // The outbound test dialog gets no answer, and its title is the only text shown in
                // the whole run.
                Menu(form, "Mapping", "Outbound test");
                Menu(form, "Mapping", "Switch to Inbound mapping");
                seen.Add(state());
            });
            // Switching back brings the seven inbound rules again, so each direction keeps its own
            // rule list.
            Assert.Equal(new[] { "Inbound True False 7", "Outbound False True 3", "Inbound True False 7" }, seen);
            Assert.Equal(new[] { "Outbound test of ADTA01" }, shown);
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void ATriggerCreatedOnTheStartTableQueuesItsRowsAndIsEditedAndDeleted(string provider)
        {
            using (TestDb db = NewDb(provider))
            {
                string folder = Folder(db), script = null, edited = null;
                // The queue table must exist before a trigger can insert into it.
                DAL.DBService.RepairQueueTable(db.ConnectionString, db.Provider, "HL7_QUEUE");
                object queued = null, left = null;
                List<string> shown = Run(folder, form =>
                {
                    // Triggers are made from the outbound direction, on the event's start table,
                    // which is PATIENTS here.
                    Menu(form, "Mapping", "Switch to Outbound mapping");
                    // This opens the create form, handled by the first Action, which keeps the
                    // generated script and clicks Create. The success message takes OK.
                    Menu(form, "Mapping", "Create Trigger");
                    db.Execute("INSERT INTO PATIENTS (last_name) VALUES ('Doe')");
                    // The one queued row carries the event, the start table, the start field, the
                    // new patient's id and status 2.
                    queued = string.Join(" ", new[] { "que_event_type", "que_start_table", "que_start_field", "que_start_value", "que_status" }
                        .Select(c => db.Scalar("SELECT " + c + " FROM HL7_QUEUE")));
                    // A second Create Trigger finds the existing trigger and asks to edit it. Yes
                    // opens the edit form, handled by the second Action, and its save message
                    // takes OK.
                    Menu(form, "Mapping", "Create Trigger");
                    // Delete Trigger opens a form whose Delete button the last Action clicks.
                    Menu(form, "Mapping", "Delete Trigger");
                    db.Execute("INSERT INTO PATIENTS (last_name) VALUES ('Roe')");
                    // There is still one row, because the insert made after the delete queued
                    // nothing.
                    left = db.Scalar("SELECT COUNT(*) FROM HL7_QUEUE");
                }, (Action<Form>)(f => { script = Named<TextBox>(f, "txtScript").Text; Find<HL7IconButton>(f, "Create").PerformClick(); }),
                    DialogResult.OK, DialogResult.Yes,
                    (Action<Form>)(f => { edited = Descendants(f).OfType<TextBox>().First().Text; Find<HL7IconButton>(f, "Save").PerformClick(); }),
                    DialogResult.OK, (Action<Form>)(f => Find<HL7IconButton>(f, "Delete").PerformClick()));
                // MIN(id) is used because two patients exist by now, and only the first inserted
                // one was queued.
                Assert.Equal("ADTA01 PATIENTS id " + db.Scalar("SELECT MIN(id) FROM PATIENTS") + " 2", queued);
                Assert.Equal(1L, Convert.ToInt64(left));
                Assert.Contains("INSERT INTO HL7_QUEUE", script);
                Assert.Contains("INSERT INTO HL7_QUEUE", edited);
                Assert.Equal(new[] { "Create trigger for outbound message", "Created succesfully!",
                    "One or more triggers are already defined for the table PATIENTS.\r\nDo you want to edit existing trigger?",
                    "Edit queue triggers of PATIENTS", "Saved successfully!", "Delete queue triggers of PATIENTS" }, shown);
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void TheConfigurationChecksANewConnectionCreatesItsQueueTableAndSavesIt(string provider)
        {
            using (TestDb db = NewDb(provider))
            {
                // Folder is called without db, so the editor starts on its own SQLite file, which
                // the form shows before any change.
                string folder = Folder(), before = null, queue = null;
                bool queueAfterRepair = true;
                List<string> rules = null;
                List<string> shown = Run(folder, form =>
                {
                    // All the configuration work happens in the first Action. The rules are read
                    // after Menu returns.
                    Menu(form, "Configuration");
                    rules = Rules(form);
                }, (Action<Form>)(f =>
                {
                    Func<string, Control> control = name => Named<Control>(f, name);
                    var versions = (ComboBox)control("cbMessageConfiguratuionVersions");
                    // This is the state before editing: SQLite chosen, the default connection
                    // string, .v25 as both the only and the current version, and the queue label
                    // hidden.
                    before = ((RadioButton)control("rbSQLite")).Checked + " " + control("txtConnectionString").Text + " " +
                        string.Join(",", versions.Items.Cast<string>()) + " " + versions.Text + " " + control("lblQueue").Visible;
                    ((RadioButton)control(provider == "SQLite" ? "rbSQLite" : "rbMySQL")).PerformClick();
                    control("txtConnectionString").Text = db.ConnectionString;
                    ((Button)control("btnCheckConnection")).PerformClick();
                    // Checking the connection shows a message that takes the first OK. Since the
                    // new database has no queue table, the label now offers to create it.
                    queue = control("lblQueue").Text;
                    // A click on the label opens the repair form. The second Action clicks Run,
                    // and the last OK answers its result message.
                    Raise(control("lblQueue"), "OnClick", EventArgs.Empty);
                    // The label hides once the table exists.
                    queueAfterRepair = control("lblQueue").Visible;
                    ((Button)control("btnSave")).PerformClick();
                }), DialogResult.OK, (Action<Form>)(f => Find<HL7IconButton>(f, "Run").PerformClick()), DialogResult.OK);
                Assert.Equal("True Data Source=HL7Mapper.db; Version=3; .v25 .v25 False", before);
                Assert.Equal(new[] { "HL7 Mapping configuration", "The connection to the database works.", "Create or repair the queue table HL7_QUEUE",
                    "The queue table HL7_QUEUE was created." }, shown.Take(4));
                Assert.Equal("The queue table HL7_QUEUE does not exist. Click here to create it.", queue);
                Assert.False(queueAfterRepair);
                // The table is created empty.
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM HL7_QUEUE")));
                string config = File.ReadAllText(Path.Combine(folder, "HL7Mapper.exe.config"));
                // Saving writes the provider and the connection string together into the editor's
                // config file.
                Assert.Contains("providerName=\"" + provider + "\" connectionString=\"" + db.ConnectionString + "\"", config);
                Assert.Equal(7, rules.Count);
            }
        }

        [Fact]
        public void AConfigurationThatCannotBeWrittenSaysSo()
        {
            string folder = Folder(), config = Path.Combine(folder, "HL7Mapper.exe.config");
            List<string> shown = Run(folder, form => Menu(form, "Configuration"), (Action<Form>)(f =>
            {
                // a folder where the configuration file was cannot be written as a file
                File.Delete(config);
                Directory.CreateDirectory(config);
                ((Button)Named<Control>(f, "btnSave")).PerformClick();
            }));
            // There are two entries: the configuration form's title and an error naming the file,
            // which is given no answer.
            Assert.Equal(2, shown.Count);
            Assert.Contains("HL7Mapper.exe.config", shown[1]);
        }

        [Fact]
        public void HelpShowsAboutAndRegisterWithTheLicenceMessage()
        {
            string message = null;
            bool registerLeft = false;
            List<string> shown = Run(Folder(), form =>
            {
                // About is answered with null, so its dialog is only recorded.
                Menu(form, "Help", "About HL7 Mapping application");
                Menu(form, "Help", "Register");
                // The last menu item is Help and its second entry is Register, which stays
                // available after Evaluate.
                registerLeft = Descendants(form).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>().Last().DropDownItems[1].Available;
            }, null, (Action<Form>)(f =>
            {
                message = Named<Label>(f, "lblEvalMessage").Text;
                Named<Button>(f, "btnEvaluate").PerformClick();
            }));
            Assert.Equal(new[] { "About HL7 Mapping application", "Register" }, shown);
            Assert.Equal("License doesn't exists or not valid", message);
            Assert.True(registerLeft);
        }

        [Fact]
        public void TheServiceMapsAMessageByAMappingFileMadeAndSavedInTheEditor()
        {
            // The service runs with outbound processing turned off.
            using (var service = new ServiceTests.Service().Set("OutboundEnabled", false))
            {
                string rules = Path.Combine(service.Folder, "editor.hl7kit");
                string folder = Folder();
                string config = Path.Combine(folder, "HL7Mapper.exe.config");
                // Removing the mapping name opens the editor with no mapping. Pointing the data
                // source at the service's own database makes the editor show that database's
                // tables.
                File.WriteAllText(config, File.ReadAllText(config).Replace("sample.hl7kit", "")
                    .Replace("Data Source=HL7Mapper.db;", "Data Source=" + Path.Combine(service.Folder, "DicomServer.db") + ";"));
                Run(folder, form =>
                {
                    Descendants(Descendants(form).OfType<MessageView>().First()).OfType<HL7ComboBox>().First().SelectedItem = "ADTA01";
                    // PATIENT is the service database's table, not PATIENTS from the editor's
                    // sample database.
                    Descendants(form).OfType<DBStructure>().SelectMany(p => Descendants(p).OfType<ComboBox>()).First().SelectedItem = "PATIENT";
                    Drop(Column(form, "PATIENT", "patient_id"), Node(EventTree(form), "3. Patient_Identifier"));
                    Drop(Column(form, "PATIENT", "last_name"), Node(EventTree(form), "5. Patient_Name"));
                    // Box 4 holds the component. Setting it to 1 keeps only the first component of
                    // the name field, so last_name gets one part of the name.
                    TextBox component = Descendants(form).OfType<OneRulePresentation>().First(r => r.Rule != null && r.Rule.TableField == "last_name").Controls.OfType<TextBox>().ElementAt(4);
                    component.Focus();
                    component.Text = "1";
                    // Save As writes the mapping to the rules path in the service folder, which is
                    // the one answer given.
                    Menu(form, "File", "Save As");
                }, rules);
                string hotFolder = Directory.CreateDirectory(Path.Combine(service.Folder, "in")).FullName;
                // The service is told to use that mapping and the hot folder, and Start comes
                // after every setting.
                service.Set("MappingXMLName", rules).Set("IsIncomingHotFolder", true).Set("IncomingHotFolderPath", hotFolder).Start();
                File.WriteAllText(Path.Combine(hotFolder, "a.hl7"), ServiceTests.Adt("HIS"));
                // Waits until exactly one patient row exists; "the patient" names what was
                // awaited.
                ServiceTests.WaitFor(() => Convert.ToInt64(service.Scalar("SELECT COUNT(*) FROM PATIENT")) == 1, "the patient");
                // The || operator concatenates in SQLite, so the text is the two mapped columns of
                // the row.
                Assert.Equal("P1|DOE", service.Scalar("SELECT patient_id || '|' || last_name FROM PATIENT"));
            }
        }
    }
}
