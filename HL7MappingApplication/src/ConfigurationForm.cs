/*
 * Lets the user edit the application settings and the mapping database connection, reading them
 * from AppInfo.config on load and writing them back on Save. The provider radio buttons carry
 * provider names in their Tag values ("System.Data.SqlClient", "mysql", "SQLite"), and
 * GetProviderName turns the checked one into the name used for saving, connection checks and queue
 * checks. For MSSQL the wizard starts an editor on a per-user Mapper.udl copy, and the timer polls
 * until that process exits, then pulls the connection string out of the file. After the connection
 * changes, CheckQueueTable shows lblQueue with the error when the queue table check fails, and
 * clicking that label opens the repair dialog. The built-in button first tries the connection with
 * the built-in catalog and otherwise runs an install batch through cmd.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using HL7MappingApplication.BL;
using HL7MappingApplication.DL;
using System.IO;
using System.Data.SqlClient;
using DAL;
using HL7MappingApplication;

namespace HL7MappingApplication
{
    public partial class ConfigurationForm : Form
    {
        /// <summary>
        /// Per-user copy of Mapper.udl; StartWizard sets it and UpdateConnectionFromUDL reads it
        /// after the editor exits.
        /// </summary>
        private String AppDataUDLPath;
        /// <summary>
        /// The running UDL editor; it is non-null only from StartWizard until the timer tick that
        /// sees it exit.
        /// </summary>
        private Process Pr;
        public ConfigurationForm()
        {
            InitializeComponent();
            
            // The registration label shows only when the license check fails; clicking it opens
            // the Register dialog.
            if (Program._license.Check())
                lblRegister.Visible = false;
            else
                lblRegister.Visible = true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveConfiguration();
        }

        private void ConfigurationForm_Load(object sender, EventArgs e)
        {
            LoadConfiguration();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            SelectRulePath();
        }

        private void btnCheckConnection_Click(object sender, EventArgs e)
        {
            CheckConnection();
        }

        private void btnWizard_Click(object sender, EventArgs e)
        {
            // MSSQL runs the UDL wizard; SQLite picks a .db file and builds e.g. "Data
            // Source=C:\x.db; Version=3;". With MySQL selected the button is hidden, so nothing
            // happens here.
            if (rbMSSQL.Checked)
                StartWizard();
            if (rbSQLite.Checked)
                if (openSQLiteDB.ShowDialog() == DialogResult.OK)
                    txtConnectionString.Text = "Data Source=" + openSQLiteDB.FileName + "; Version=3;";
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
            // The timer is started only by StartWizard, so Pr is set when this runs.
            UpdateConnectionFromUDL();
        }

        private void lblQueue_Click(object sender, EventArgs e)
        {
            CreateRepairQueueTable();
        }
        #region "time consuming tasks"
        /// <summary>
        /// On any exception the message is shown and config.Save at the end is skipped; because
        /// btnSave has DialogResult OK, the dialog still closes afterwards.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                if (AppInfo.CurrentRules != null)
                {
                    // The last XML path is stored only while rules are loaded; otherwise the
                    // stored value is left as it was.
                    AppInfo.ResetOneSettingValue("LastXMLPath", AppInfo.CurrentRules.PathToXMLs);
                }
                AppInfo.ResetOneSettingValue("LastDirection", ((int)AppInfo.CurrentDirection).ToString());
                // With no selection, for example when the rules folder has no msgRules.* files, an
                // empty version is stored.
                if (cbMessageConfiguratuionVersions.SelectedItem != null)
                    AppInfo.ResetOneSettingValue("MsgConfigVersion", cbMessageConfiguratuionVersions.SelectedItem.ToString());
                else
                    AppInfo.ResetOneSettingValue("MsgConfigVersion", "");
                AppInfo.ResetOneSettingValue("RulesPath", txtRulePath.Text);
                AppInfo.ResetOneSettingValue("UseLast", chbUseLast.Checked ? "true" : "false");
                AppInfo.ResetOneSettingValue("RollbackInboundTest", chbInboundRollback.Checked ? "true" : "false");
                AppInfo.ResetOneSettingValue("SegmentSeparator", txtSegmentSeparator.Text);
                // Connection string and provider come from the current controls, and DBService is
                // reloaded with them before the file is saved, so the running application switches
                // to the new connection.
                AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString = txtConnectionString.Text;
                AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName = GetProviderName();
                DBService.LoadCurrentDBService(txtConnectionString.Text, GetProviderName(), true);
                AppInfo.config.Save(System.Configuration.ConfigurationSaveMode.Modified);

  
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
            }
        }
        private void LoadConfiguration()
        {
            // Settings are compared to the literal "true"; any other value unchecks the box.
            chbUseLast.Checked = AppInfo.config.AppSettings.Settings["UseLast"].Value == "true";
            chbInboundRollback.Checked = AppInfo.config.AppSettings.Settings["RollbackInboundTest"].Value == "true";
            txtConnectionString.Text = AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
            // MSSQL is checked by default in the designer, so any provider name other than "mysql"
            // or "SQLite" leaves MSSQL selected.
            if(AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName == "mysql")
                rbMySQL.Checked = true;
            if (AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName == "SQLite")
            {
                rbSQLite.Checked = true;
                btnWizard.Text = "Select Data Base";
            }

            // Enabled only for MSSQL connections that don't already name the built-in catalog; a
            // string containing "Initial Catalog=RZ_DICOM_HL7" disables it.
            btnBuiltIn.Enabled = rbMSSQL.Checked && !txtConnectionString.Text.Contains("RZ_DICOM_HL7");
            btnWizard.Visible = rbMSSQL.Checked || rbSQLite.Checked;

            txtRulePath.Text = AppInfo.config.AppSettings.Settings["RulesPath"].Value;
            // An empty rules path falls back to the startup folder with a trailing backslash, the
            // same form SelectRulePath produces.
            if (txtRulePath.Text == "")
                txtRulePath.Text = Application.StartupPath + "\\";
            LoadMsgVersions();
            // The saved version is applied only when the rules folder yielded at least one
            // version.
            if (cbMessageConfiguratuionVersions.Items.Count > 0)
                cbMessageConfiguratuionVersions.SelectedItem = AppInfo.config.AppSettings.Settings["MsgConfigVersion"].Value;
            // A missing SegmentSeparator setting falls back to the designer default "0xD".
            if (AppInfo.config.AppSettings.Settings["SegmentSeparator"] != null)
                txtSegmentSeparator.Text = AppInfo.config.AppSettings.Settings["SegmentSeparator"].Value;
            else
                txtSegmentSeparator.Text = "0xD";    
            // Focus starts on Cancel.
            ActiveControl = btnCancel;
            #region "time consuming block"
            try
            {
                // The queue check runs only when the saved connection names a catalog, and any
                // failure here is swallowed so the form still opens.
                if (!DBService.IsInitialCatalogEmpty(AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString, AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName))
                    CheckQueueTable("");
            }
            catch (Exception ex)
            {

            }
            #endregion

        }
        #endregion

        private void SelectRulePath()
        {
            try
            {
                // Assigning a path the dialog rejects throws; it is ignored and the dialog opens
                // at its own default.
                folderBrowserDialog.SelectedPath = txtRulePath.Text;
            }
            catch (Exception ex)
            {
            }
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // The trailing backslash keeps the path in the same form as the startup-path
                // fallback.
                txtRulePath.Text = folderBrowserDialog.SelectedPath + "\\";
            }
            // Versions are reloaded even when the dialog was cancelled, which re-selects the saved
            // version.
            LoadMsgVersions();
            if (cbMessageConfiguratuionVersions.Items.Count > 0)
                cbMessageConfiguratuionVersions.SelectedItem = AppInfo.config.AppSettings.Settings["MsgConfigVersion"].Value;
        }
        /// <summary>
        /// Returns the Tag of the checked radio button, falling back to the MSSQL tag; these
        /// strings match the provider names compared in LoadConfiguration and
        /// LoadConnectionStringToView.
        /// </summary>
        private String GetProviderName()
        {
            if (rbMSSQL.Checked)
                return rbMSSQL.Tag.ToString();
            if (rbMySQL.Checked)
                return rbMySQL.Tag.ToString();
            if (rbSQLite.Checked)
                return rbSQLite.Tag.ToString();
            return rbMSSQL.Tag.ToString();
        }
        /// <summary>
        /// Connection failures are reported in a MessageBox and stop here; only a successful check
        /// with a catalog name shows the success message and then runs the queue check.
        /// </summary>
        private void CheckConnection()
        {
            try
            {
                
                try
                {
                    String InitCatalog = "";
                    // DBService fills InitCatalog through the ref parameter.
                    DBService.CheckConnection(txtConnectionString.Text, GetProviderName(), ref InitCatalog);
                    // An empty catalog name after the check is reported as an empty initial catalog.
                    if (InitCatalog == "")
                    {
                        AppInfo.ShowMessageForm(Properties.Resources.EmptyInitCatalogError, "Error", MessageMode.Error, false, false);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "HL7 Mapper error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                
                AppInfo.ShowMessageForm(Properties.Resources.ConnectionStringValidMessage, "Check connection", MessageMode.OK, false, false);
                CheckQueueTable(txtConnectionString.Text);
                
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
            }
           
        }
        /// <summary>
        /// Each combo item is a file extension, so "msgRules.v25" becomes ".v25"; this string is
        /// what Save stores as MsgConfigVersion.
        /// </summary>
        private void LoadMsgVersions()
        {
            cbMessageConfiguratuionVersions.Items.Clear();
            if (Directory.Exists(txtRulePath.Text))
            {
                String[] files = Directory.GetFiles(txtRulePath.Text, "msgRules.*");
                
                foreach (String file in files)
                {
                    cbMessageConfiguratuionVersions.Items.Add(new FileInfo(file).Extension);
                }
            }
        }
        private void StartWizard()
        {
            try
            {
                // The template next to the executable is copied to ConfPath only once, so later
                // runs edit the same user copy.
                AppDataUDLPath = AppInfo.ConfPath + "Mapper.udl";
                if (!File.Exists(AppDataUDLPath))
                    File.Copy(Application.StartupPath + "\\Mapper.udl", AppDataUDLPath);
                 
                // A previous editor still open is killed and the timer stopped before a new one
                // starts, so only one process is ever polled.
                if (Pr != null)
                {
                    tmr.Stop();
                    Pr.Kill();
                    Pr = null;
                }
                Pr = new Process();
                Pr.StartInfo.FileName = AppDataUDLPath;
                // Starting the .udl file opens it with its associated handler; the timer then
                // polls for that process to exit.
                Pr.Start();
                tmr.Start();
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
            }
           
        }
        private void UpdateConnectionFromUDL()
        {
            // Until the editor exits each tick does nothing.
            if (Pr.HasExited)
            {
                tmr.Stop();
                Pr = null;
                StreamReader Reader = null;
                try
                {
                    Reader = new StreamReader(AppDataUDLPath);
                    String Con = Reader.ReadToEnd();
                    // The search is case-insensitive, but the substrings are cut from the original
                    // text, so the case is kept.
                    int providerindex = Con.ToLower().IndexOf("provider");
                    if (providerindex >= 0)
                    {
                        // The provider part up to its first ';' is dropped:
                        // "Provider=SQLOLEDB.1;Integrated Security=SSPI;Initial Catalog=X" becomes
                        // "Integrated Security=SSPI;Initial Catalog=X". Without "provider" the
                        // text box is left unchanged.
                        Con = Con.Substring(providerindex); //cut off all before Provider
                        providerindex = Con.ToLower().IndexOf(";");
                        Con = Con.Substring((providerindex + 1));
                        txtConnectionString.Text = Con.Trim();
                        rbMSSQL.Checked = true;
                    }
                }
                catch (Exception ex)
                {
                    AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
                }
                finally
                {
                    if (Reader != null)
                        Reader.Close();
                    // Brings the form back to the front after the external editor closes.
                    Activate();
                }
                // Runs even when reading the file failed, using whatever connection text is in the
                // box.
                CheckQueueTable(txtConnectionString.Text);
            }
        }
        #region Queue Methods
        /// <summary>
        /// Success hides the label; on failure the exception text is shown in a salmon label the
        /// user can click to repair the table.
        /// </summary>
        private void CheckQueueTable(String ConnectionString)
        {
            try
            {
                AppInfo.CheckQueueTable(ConnectionString, GetProviderName());
                lblQueue.Visible = false;
            }
            catch (Exception ex)
            {
                lblQueue.Text = ex.Message;
                lblQueue.BackColor = System.Drawing.Color.LightSalmon;
                lblQueue.Visible = true;
            }

        }
        private void CreateRepairQueueTable()
        {
            // The table name comes from the QueueTableName setting; the check afterwards refreshes
            // the label with the repair result.
            QueueTableRepair newFrm = new QueueTableRepair(txtConnectionString.Text, GetProviderName(), AppInfo.config.AppSettings.Settings["QueueTableName"].Value);
            newFrm.ShowDialog();
            CheckQueueTable(txtConnectionString.Text);
        }

        private void lblRegister_Click(object sender, EventArgs e)
        {
            Register newFrm = new Register(Program._license, "NotRelevant");
            newFrm.ShowDialog();
        }

        private void btnBuiltIn_Click(object sender, EventArgs e)
        {
            ConnectToBuiltInDB();
        }
        private void ConnectToBuiltInDB()
        {
            // The builder keeps every other part of the current connection string and only
            // replaces the catalog.
            SqlConnectionStringBuilder SB = new SqlConnectionStringBuilder(txtConnectionString.Text);
            SB.InitialCatalog = "RZ_DICOM_HL7";
            SqlConnection conn = new SqlConnection(SB.ConnectionString);
            try
            {
                // When the built-in catalog opens, the text box takes the rebuilt string and no
                // install is run.
                conn.Open();
                txtConnectionString.Text = SB.ConnectionString;
                conn.Close();
                
            }
            catch (Exception ex)
            {
                // Server names containing characters cmd treats specially, or line breaks, are
                // refused before the name is written into the batch file.
                if (SB.DataSource.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) >= 0)
                {
                    MessageBox.Show("Invalid server name", "HL7 Mapper error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                // The placeholders in the batch file are replaced in a copy next to it, so the
                // batch file keeps them for the next install.
                String batfile = Application.StartupPath + "\\MSSQLScripts\\installDB.bat";
                String runfile = Application.StartupPath + "\\MSSQLScripts\\installDB_run.bat";
                String s = File.ReadAllText(batfile);
                s = s.Replace("[ServerName]", SB.DataSource);

                // The script name becomes a full path, so the batch finds it whatever cmd's
                // working folder is.
                s = s.Replace("RZ_DICOM_HL7_CreateDB_Script.sql", Application.StartupPath + "\\MSSQLScripts\\RZ_DICOM_HL7_CreateDB_Script.sql" );
                try
                {
                    File.WriteAllText(runfile, s);
                    // With /k the cmd window stays open after the batch ends, and WaitForExit
                    // blocks this form until the user closes it.
                    String args = string.Format("/k \"{0}\"", runfile);
                    Process prs = System.Diagnostics.Process.Start("cmd", args);
                    prs.WaitForExit();
                    prs.Close();
                    // The text is switched to the built-in catalog once cmd exits; the queue check
                    // below then shows whether the database is usable.
                    txtConnectionString.Text = SB.ConnectionString;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message, "HL7 Mapper error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
            }
            // Reached after a successful open or a finished install, but not after a refused name
            // or a failed batch run.
            CheckQueueTable(txtConnectionString.Text);
        }
        #endregion

        private void rbMSSQL_Click(object sender, EventArgs e)
        {
            // A radio button's Click fires after it becomes checked, so the Checked flags read in
            // LoadConnectionStringToView already reflect this choice.
            LoadConnectionStringToView(rbMSSQL.Tag.ToString());
        }

        private void rbMySQL_Click(object sender, EventArgs e)
        {
            LoadConnectionStringToView(rbMySQL.Tag.ToString());
        }
        private void LoadConnectionStringToView(String ProviderName)
        {
            // The wizard is hidden for MySQL, which has neither a UDL wizard nor a file to pick.
            btnWizard.Visible = rbMSSQL.Checked || rbSQLite.Checked;

            switch (ProviderName)
            {
                case "System.Data.SqlClient":
                    btnWizard.Text = "Connection Wizard";
                    break;
                case "mysql":
                    btnWizard.Text = "Connection Wizard";
                    break;
                case "SQLite":
                    btnWizard.Text = "Select Data Base";
                    break;
                default:
                    break;
            }
            // Going back to the saved provider restores its saved connection. Other providers get
            // a template with an empty catalog or database. The built-in button follows the new
            // connection text.
            if (AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName == ProviderName)
            {
                txtConnectionString.Text = AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
                btnBuiltIn.Enabled = rbMSSQL.Checked && !txtConnectionString.Text.Contains("RZ_DICOM_HL7");
                return;
            }
            switch (ProviderName)
            {
                case "System.Data.SqlClient":
                    // The MSSQL and MySQL templates leave the catalog or database empty for the
                    // user to fill in; the SQLite template points at DicomServer.db in the startup
                    // folder.
                    txtConnectionString.Text = "Data Source=.\\sqlexpress;Initial Catalog=;integrated security=SSPI;persist security info=False";
                    break;
                case "mysql":
                    txtConnectionString.Text = "Server=localhost;Database=;Uid=root;Pwd=;";
                    break;
                case "SQLite":
                    txtConnectionString.Text = "Data Source=" + Application.StartupPath + "\\DicomServer.db; Version=3;";
                    break;
                default:
                    break;
            }        
            btnBuiltIn.Enabled = rbMSSQL.Checked && !txtConnectionString.Text.Contains("RZ_DICOM_HL7");
        }

        private void rbSQLite_Click(object sender, EventArgs e)
        {
            LoadConnectionStringToView(rbSQLite.Tag.ToString());
        }

    }
    
}
