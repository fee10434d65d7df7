/*
 * Dialog that generates a create-trigger SQL script for one table and field and shows it in an
 * editable text box. From there the user can copy the script, save it to a .sql file, or run it
 * against the database. On load, the table's columns fill cmbColumns and the script is generated.
 * While cbGetType is checked, the script takes its event type column from the combobox instead of
 * the column name given to the constructor. Any change to either control regenerates the text and
 * replaces manual edits.
 */
using System;
using System.Windows.Forms;
using DAL;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
    public partial class CreateTriggerForm : Form
    {
        private string _TblName;
        private string _FldName;
        /// <summary>
        /// Column used for the event type while cbGetType is unchecked.
        /// </summary>
        private string _MessTypeFldName;

        public CreateTriggerForm(string TblName, string FldName, string MessTypeFldName)
        {
            InitializeComponent();
            _TblName = TblName;
            _FldName = FldName;
            _MessTypeFldName = MessTypeFldName;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtScript.Text);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Open and write errors are reported with the title "Error", and the writer is closed
            // in finally either way. The outer handler reports failures raised while closing.
            if (saveScriptDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    System.IO.StreamWriter sw = null;
                    try
                    {
                        sw = new System.IO.StreamWriter(saveScriptDialog.FileName);
                        sw.Write(txtScript.Text);
                    }
                    catch (Exception x)
                    {
                        AppInfo.ShowMessageForm(x.Message, "Error", MessageMode.Error, false, false);
                    }
                    finally
                    {
                        if (sw != null)
                            sw.Close();
                    }
                }
                catch (Exception x)
                {
                    AppInfo.ShowMessageForm(x.Message, "HL7 Mapper error", MessageMode.Error, false, false);
                }
            }
        }

        /// <summary>
        /// SelectedIndexChanged is attached only after binding and preselection, so those steps do
        /// not call CreateTriggerText; the script is built once explicitly instead.
        /// </summary>
        private void CreateTriggerForm_Load(object sender, EventArgs e)
        {
            TableEntry table = DBService.FindTable(_TblName);
            cmbColumns.DataSource = table.ColumnsList;
            cmbColumns.DisplayMember = "ColumnName";
            cmbColumns.ValueMember = "ColumnName";

            // For the MESSAGES table, the combobox starts on message_type when that column exists.
            if (_TblName == "MESSAGES" && table.FindColumnByName("message_type") != null)
                cmbColumns.SelectedValue = "message_type";
            CreateTriggerText();

            cmbColumns.SelectedIndexChanged += new EventHandler(cmbColumns_SelectedIndexChanged);

            cmbColumns.GetItemValuesHandler = new CommonControls.GetItemValues(cmbColumnsGetItemValues);
        }

        /// <summary>
        /// Supplies the owner-drawn combobox with each item's text, and reports every column as
        /// enabled and not in use.
        /// </summary>
        private string cmbColumnsGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            IsInUse = false;
            IsEnabled = true;
            return (cmbColumns.Items[Idx] as TableColumn).ColumnName;
        }

        /// <summary>
        /// Rebuilds the whole script and discards manual edits. The trigger name depends only on
        /// the table and field.
        /// </summary>
        private void CreateTriggerText()
        {
            string TriggerName = AppInfo.BuildTriggerName(_TblName, _FldName);

            if (cbGetType.Checked)
                txtScript.Text = DBService.GetCreateTriggerText(TriggerName, AppInfo.CurrentEventType, _TblName, _FldName, cmbColumns.SelectedValue.ToString());
            else
                txtScript.Text = DBService.GetCreateTriggerText(TriggerName, AppInfo.CurrentEventType, _TblName, _FldName, _MessTypeFldName);

            // Places the caret at the start with nothing selected.
            txtScript.Select(0, 0);
        }

        /// <summary>
        /// Drops any trigger with the same name first, so creating again replaces it. The script
        /// run is whatever txtScript holds, including the user's edits.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                DBService.DropTrigger(_TblName, AppInfo.BuildTriggerName(_TblName, _FldName));
                DBService.CreateTrigger(_TblName, AppInfo.BuildTriggerName(_TblName, _FldName), txtScript.Text);
                AppInfo.ShowMessageForm("Created succesfully!", "Create queue trigger", MessageMode.OK, false, false);
            }
            catch (Exception x)
            {
                AppInfo.ShowMessageForm(x.Message, "HL7 Mapper error", MessageMode.Error, false, false);
            }
        }

        /// <summary>
        /// Keeps the combobox usable only while the checkbox is checked, and regenerates the script
        /// from the chosen source.
        /// </summary>
        private void cbGetType_CheckedChanged(object sender, EventArgs e)
        {
            cmbColumns.Enabled = cbGetType.Checked;
            CreateTriggerText();
        }

        private void cmbColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            CreateTriggerText();
        }
    }
}
