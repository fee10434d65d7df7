/*
 * Drives the mapping editor in its outbound direction, plus its ACK and DICOM jobs. Outbound
 * prepares a folder whose config makes the editor open outbound, first adding patient and visit
 * rows when a separate database is used. Run from EditorTests performs each job and gives the
 * dialogs their answers in order. Pane, Structure and Preview reach the outbound tree and the
 * message preview by control name, ColumnData builds what a dragged column carries, and Saved
 * reads the mapping file back after File Save. MakeDicomFile builds a small DICOM file with
 * dump2dcm for the last two tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using HL7MappingApplication;
using HL7MappingApplication.Components;
using Xunit;
using static HL7Engine.Tests.EditorTests;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The outbound, ACK and DICOM jobs of the mapping editor, done in its window through the
    /// controls and handlers that a user's clicks, drops and typing reach, on a copy of the shipped
    /// SQLite database (the preview also on a MariaDB database with the same tables).
    /// </summary>
    [Collection("DB")]
    public class EditorJobsOutboundTests
    {
        /// <summary>
        /// A folder like bin/ (EditorTests.Folder) left in the outbound direction; db has the rows
        /// of the shipped database.
        /// </summary>
        static string Outbound(TestDb db = null)
        {
            // Only a fresh database needs rows. The visit refers to patient id 1, the first id of
            // the new table.
            if (db != null)
                db.Execute("INSERT INTO PATIENTS (patient_id, last_name, first_name, birth_date, sex) VALUES ('12345', 'DOE', 'JOHN', '19700101', 'M');" +
                    "INSERT INTO VISITS (patient, visit_number, patient_class) VALUES (1, 'V100', 'I');");
            string folder = Folder(db), config = Path.Combine(folder, "HL7Mapper.exe.config");
            // Setting LastDirection to 1 makes the editor open in the outbound direction.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"LastDirection\" value=\"0\"", "\"LastDirection\" value=\"1\""));
            return folder;
        }

        static XmlNode Saved(string folder, string xpath)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(folder, "sample.hl7kit"));
            // Reads the mapping as File Save wrote it in that folder and returns the first node
            // that matches.
            return doc.SelectSingleNode(xpath);
        }

        /// <summary>What a column of the database pane carries when it is dragged.</summary>
        static MessageNodeInfo ColumnData(string table, string column)
        {
            // Only the table and column arguments carry values; the rest are zeros, empty strings
            // and -1.
            return new MessageNodeInfo(0, 0, 0, "", "", "", "", "", table, column, "", 0, -1, -1, -1, "", "");
        }

        /// <summary>The outbound (and DICOM) pane.</summary>
        static MessageStructure Pane(Control parent)
        {
            return Named<MessageStructure>(parent, "messageStructure");
        }

        static TreeView Structure(Control parent)
        {
            return Named<TreeView>(Pane(parent), "tvStruct");
        }

        static string Preview(MainFrm form)
        {
            // The preview is the rich text box inside the pane's message text view.
            return Descendants(Named<MessageTextView>(Pane(form), "messageTextView")).OfType<RichTextBox>().First().Text;
        }

        [Fact]
        public void PickingAnOutboundEventShowsItsStructureAndRules()
        {
            List<string> other = null, back = null;
            List<string> shown = Run(Outbound(), form =>
            {
                ComboBox events = Named<ComboBox>(Pane(form), "cbMsgList");
                // In the sample mapping, ORUR01 has neither rules nor a start table.
                events.SelectedItem = "ORUR01";
                Assert.Equal("ORUR01", Structure(form).Nodes[0].Text);
                Assert.Equal("", Named<TextBox>(form, "txtStartTable").Text);
                other = Rules(form);
                events.SelectedItem = "ADTA01";
                back = Rules(form);
                Assert.Equal("PATIENTS", Named<TextBox>(form, "txtStartTable").Text);
                // The marker is plural because PID-5 carries two rules, components 1 and 2.
                Assert.EndsWith("<- Outbound rules... ", Node(Structure(form), "5. Patient_Name").Text);
            });
            Assert.Empty(other);
            Assert.Equal(new[] { "PID-3.1 PATIENTS.patient_id", "PID-5.1 PATIENTS.last_name", "PID-5.2 PATIENTS.first_name" }, back);
            // Changing the event opens no dialog.
            Assert.Empty(shown);
        }

        [Fact]
        public void DroppingAColumnOnAFieldMakesARuleThePreviewUses()
        {
            string folder = Outbound();
            List<string> shown = Run(folder, form =>
            {
                TreeView tree = Structure(form);
                TreeNode birth = Node(tree, "7. Date_Time_of_Birth");
                // The three-argument Drop hands ColumnData to the tree at the birth node, as a
                // drag from the database pane does.
                Drop(tree, ColumnData("PATIENTS", "birth_date"), birth);
                Assert.Contains("PID-7.-1 PATIENTS.birth_date", Rules(form));
                Assert.EndsWith("<- Outbound rule... ", birth.Text);
                // The preview puts the birth date in PID-7, after the name in PID-5 and an empty
                // PID-6.
                Assert.Contains("|DOE^JOHN||19700101", Preview(form));
                Menu(form, "File", "Save");
            });
            // The rule is saved under the event as a Rule element with SeqNum 7 that names the
            // column.
            Assert.Equal("birth_date", Saved(folder, "//Outbound/ADTA01/Rule[@SeqNum='7']/@TblField").Value);
            Assert.Empty(shown);
        }

        [Fact]
        public void DoubleClickOnAFieldMakesAConstantRule()
        {
            string folder = Outbound();
            List<string> shown = Run(folder, form =>
            {
                TreeView tree = Structure(form);
                TreeNode sex = Node(tree, "8. Administrative_Sex");
                // A click first selects the node. The double click then opens the constant dialog,
                // which the Action fills with F and accepts.
                Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(sex, MouseButtons.Left, 1, 0, 0));
                Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(sex, MouseButtons.Left, 2, 0, 0));
                Assert.Contains("PID-8.-1 **CONSTANT**.F", Rules(form));
                // With no birth date rule, PID-6 and PID-7 stay empty and F lands in PID-8.
                Assert.Contains("|DOE^JOHN|||F", Preview(form));
                Menu(form, "File", "Save");
            }, (Action<Form>)(dialog =>
            {
                dialog.Controls.OfType<TextBox>().First().Text = "F";
                dialog.AcceptButton.PerformClick();
            }));
            XmlNode rule = Saved(folder, "//Outbound/ADTA01/Rule[@SeqNum='8']");
            // A constant is stored with **CONSTANT** as the table name and the value itself in
            // TblField.
            Assert.Equal("**CONSTANT**", rule.Attributes["TblName"].Value);
            Assert.Equal("F", rule.Attributes["TblField"].Value);
            Assert.Equal(new[] { "Constant value of PID/Administrative_Sex" }, shown);
        }

        [Fact]
        public void DoubleClickOnTheFieldSeparatorMakesNoRule()
        {
            List<string> rules = null;
            List<string> shown = Run(Outbound(), form =>
            {
                TreeView tree = Structure(form);
                TreeNode separator = Node(tree, "1. Field Separator");
                Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(separator, MouseButtons.Left, 1, 0, 0));
                // PID-1 takes no rule: the list stays the sample's three rules and no dialog
                // opens.
                Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(separator, MouseButtons.Left, 2, 0, 0));
                rules = Rules(form);
            });
            Assert.Equal(new[] { "PID-3.1 PATIENTS.patient_id", "PID-5.1 PATIENTS.last_name", "PID-5.2 PATIENTS.first_name" }, rules);
            Assert.Empty(shown);
        }

        [Fact]
        public void DroppingAColumnOnTheStartPointMakesItTheStart()
        {
            string folder = Outbound();
            List<string> shown = Run(folder, form =>
            {
                TextBox start = Named<TextBox>(form, "txtStartTable");
                Assert.True(start.Visible);
                // Drop without a node targets the start table box itself.
                Drop(start, ColumnData("PATIENTS", "patient_id"));
                Assert.Equal("patient_id", Named<TextBox>(form, "txtStartField").Text);
                // the preview starts from the last row's value
                Assert.Equal("12345", Named<MaskedTextBox>(Pane(form), "txtxStartPoint").Text.Trim());
                // The start value 12345 fills PID-3, and the name follows in PID-5.
                Assert.Contains("PID|||12345||DOE^JOHN", Preview(form));
                Menu(form, "File", "Save");
            });
            Assert.Equal("patient_id", Saved(folder, "//Outbound/ADTA01/@StartField").Value);
            Assert.Empty(shown);
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("mysql")]
        public void TheStartValueBuildsThePreviewFromTheDatabase(string provider)
        {
            // The SQLite case runs on the shipped database in the folder, so only mysql needs a
            // new database, which Outbound fills.
            using (TestDb db = provider == "SQLite" ? null : NewDb(provider))
            {
                List<string> shown = Run(Outbound(db), form =>
                {
                    MaskedTextBox start = Named<MaskedTextBox>(Pane(form), "txtxStartPoint");
                    // An empty start value gives an empty preview.
                    start.Text = "";
                    Assert.Equal("", Preview(form));
                    start.Text = "1";
                    Assert.Contains("PID|||12345||DOE^JOHN", Preview(form));
                    // Once a row is found, the column label shows that row's value.
                    Assert.Equal(" last_name = DOE", Column(form, "PATIENTS", "last_name").Text);
                    Assert.Equal("ADTA01", Named<MessageStructureView>(Pane(form), "messageStructureView").Tree.Nodes[0].Text);
                    start.Text = "7";
                    // A start value of 7 matches no row. The label says so and the column label
                    // loses its value.
                    Assert.Contains("Output data was not found", Named<Label>(Pane(form), "lblStartValue").Text);
                    Assert.Equal(" last_name", Column(form, "PATIENTS", "last_name").Text);
                });
                Assert.Empty(shown);
            }
        }

        [Fact]
        public void OutboundTestBuildsTheMessageOfAStartValue()
        {
            string built = null;
            List<string> shown = Run(Outbound(), form => Menu(form, "Mapping", "Outbound test"), (Action<Form>)(dialog =>
            {
                // The dialog's single-line box takes the start value, and the multi-line box shows
                // the built message.
                dialog.Controls.OfType<TextBox>().First(t => !t.Multiline).Text = "1";
                dialog.AcceptButton.PerformClick();
                built = dialog.Controls.OfType<TextBox>().First(t => t.Multiline).Text;
            }));
            Assert.StartsWith("MSH|^~\\&|HL7Mapper|", built);
            // The segments in the built text are separated by CR LF.
            Assert.Contains("\r\nPID|||12345||DOE^JOHN", built);
            Assert.Equal(new[] { "Outbound test of ADTA01" }, shown);
        }

        [Fact]
        public void TheResponseAndTheACKMappingOfAnOutboundEventAreSavedAndShown()
        {
            string folder = Outbound();
            List<string> shown = Run(folder, form =>
            {
                // With chbResp ticked, the event chosen in cbEvTypes becomes the response, and
                // chbMapACK enables the button that opens the ACK mapping.
                Named<CheckBox>(form, "chbResp").Checked = true;
                Named<ComboBox>(form, "cbEvTypes").SelectedItem = "ORUR01";
                Named<CheckBox>(form, "chbMapACK").Checked = true;
                Named<Button>(form, "btnOpenACKMapping").PerformClick();
                Menu(form, "File", "Save");
            }, (Action<Form>)(dialog =>
            {
                // In the ACK dialog the VISITS columns are added first, then patient_class is
                // dropped onto MSA-1.
                Descendants(Named<DBStructure>(dialog, "DBStructure")).OfType<ComboBox>().First().SelectedItem = "VISITS";
                Drop(Column(dialog, "VISITS", "patient_class"), Node(Structure(dialog), "1. Acknowledgment_Code"));
                Assert.Equal(new[] { "MSA-1.-1 VISITS.patient_class" }, Rules(dialog));
                // btnSave keeps the ACK rules with the mapping, and the later File Save writes
                // them to the file.
                Named<Button>(dialog, "btnSave").PerformClick();
            }));
            Assert.Equal("ORUR01", Saved(folder, "//Outbound/ADTA01/@Response").Value);
            // The ACK rule lies under the event element, which is marked ACKMappingEvent='ACK'.
            Assert.Equal("patient_class", Saved(folder, "//Outbound/ADTA01[@ACKMappingEvent='ACK']/ACK/Rule[@MsgSegment='MSA'][@SeqNum='1']/@TblField").Value);
            // A second Run on the same folder reopens the saved mapping and shows no dialog, so
            // the shown list keeps one entry.
            shown.AddRange(Run(folder, form =>
            {
                Assert.True(Named<CheckBox>(form, "chbResp").Checked);
                Assert.Equal("ORUR01", Named<ComboBox>(form, "cbEvTypes").SelectedItem);
                Assert.True(Named<CheckBox>(form, "chbMapACK").Checked);
            }));
            Assert.Equal(new[] { "ACKMappingForm" }, shown);
        }

        [Fact]
        public void TheRuleListOfANewACKMappingIsValid()
        {
            bool valid = false;
            Run(Outbound(), form =>
            {
                Named<CheckBox>(form, "chbMapACK").Checked = true;
                Named<Button>(form, "btnOpenACKMapping").PerformClick();
            }, (Action<Form>)(dialog => valid = Named<MessageRulesList>(dialog, "messageRulesList").AllIsValid()));
            Assert.True(valid);
        }

        static void MakeDicomFile(string file)
        {
            // The dump has three elements, modality, patient name and patient ID, which the tests
            // later find as structure nodes.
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
            string folder = Outbound(), sample = Path.Combine(folder, "ct.dcm");
            MakeDicomFile(sample);
            List<string> structure = null;
            List<string> shown = Run(folder, form =>
            {
                // DICOM mapping switches the pane to DICOM, where nothing is defined yet.
                Menu(form, "Mapping", "DICOM mapping");
                // no definition yet: no rules, not even the HL7 ones of the direction left
                Assert.Empty(Rules(form));
                // The button opens the definitions dialog, which the Action handles. Its New
                // button takes the sample path in a file dialog.
                Named<Button>(Pane(form), "btnViewMsgStruct").PerformClick();
                structure = Structure(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
            }, (Action<Form>)(dialog =>
            {
                // New opens the file dialog, answered with the sample
                dialog.Controls.OfType<Button>().First(b => b.Text == "New").PerformClick();
                TreeView elements = dialog.Controls.OfType<TreeView>().First();
                // Double-clicking the node makes "Modality = CT" a field of the definition, saved
                // as a Tag and a Value.
                Raise(elements, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(Node(elements, "Modality = CT"), MouseButtons.Left, 2, 0, 0));
                dialog.Controls.OfType<TextBox>().First().Text = "CT study";
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }), sample);
            // file_id (ID) comes first, followed by the file's elements in file order, each with
            // its type.
            Assert.Equal(new[] { "file_id (ID)", "Modality (CS)", "PatientName (PN)", "PatientID (LO)" }, structure);
            var definitions = new XmlDocument();
            definitions.Load(Path.Combine(folder, "DICOMDefinitions.xml"));
            Assert.Equal("CT study", definitions.SelectSingleNode("//Definition/Name").InnerText);
            Assert.Equal("CT", definitions.SelectSingleNode("//Definition/Fields/Field[Tag='Modality']/Value").InnerText);
            // The test checks only that the saved source path points to an existing file.
            Assert.True(File.Exists(definitions.SelectSingleNode("//Definition/PathToSource").InnerText));
            Assert.Equal(new[] { "DICOM definitions", "Select a sample DICOM file" }, shown);
        }

        [Fact]
        public void DICOMElementsDroppedOnColumnsMakeInboundRules()
        {
            string folder = Outbound(), template = Path.Combine(folder, "DICOMTemplates", "DICOMDefinition_0.dcm");
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            MakeDicomFile(template);
            // The template and the definitions XML are written by hand, in the shape the previous
            // test reads back.
            File.WriteAllText(Path.Combine(folder, "DICOMDefinitions.xml"), "<DICOMDefinitions><Definition><ID>DICOMDefinition_0</ID><Name>CT study</Name><PathToSource>"
                + template + "</PathToSource><Fields><Field><Tag>Modality</Tag><Value>CT</Value></Field></Fields></Definition></DICOMDefinitions>");
            List<string> shown = Run(folder, form =>
            {
                Menu(form, "Mapping", "DICOM mapping");
                Descendants(Named<DBStructure>(form, "DBStructure")).OfType<ComboBox>().First().SelectedItem = "PATIENTS";
                Drop(Column(form, "PATIENTS", "patient_id"), Node(Structure(form), "PatientID (LO)"));
                // The first part is PatientID's tag (0010,0020) read as one number, 0x00100020 =
                // 1048608, with a minus sign. The component is -1.
                Assert.Equal(new[] { "-1048608.-1 PATIENTS.patient_id" }, Rules(form));
                Menu(form, "File", "Save");
            });
            // DICOM rules are saved under Inbound, in an element named by the definition's ID.
            XmlNode rule = Saved(folder, "//Inbound/DICOMDefinition_0/Rule");
            Assert.Equal("PatientID", rule.Attributes["MsgField"].Value);
            Assert.Equal("patient_id", rule.Attributes["TblField"].Value);
            Assert.Empty(shown);
        }
    }
}
