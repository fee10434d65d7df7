using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

using HL7MSG;

namespace HL7ServiceConfiguration
{
    /// <summary>
    /// Shows the settings that the service reads from HL7Service.exe.config (its appSettings and
    /// its remote applications), lets them be edited and saves them there.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Set before the form is shown: it then starts minimized.
        /// </summary>
        public bool Minim = false;

        private ConfigurationHandler _settings;

        /// <summary>
        /// evalMessage is the licence warning, shown above the settings.
        /// </summary>
        public MainForm(bool isInstalling, string evalMessage)
        {
            InitializeComponent();
            lblEvalMessage.Text = evalMessage;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            if (Minim)
            {
                this.WindowState = FormWindowState.Minimized;
            }
            LoadSettings();
        }

        /// <summary>
        /// Opens the configuration of HL7Service.exe in this program's folder, as the service does.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                string appPath = Environment.GetCommandLineArgs()[0];
                appPath = appPath.Remove(appPath.LastIndexOf("\\") + 1);
                _settings = new ConfigurationHandler(ConfigurationManager.OpenExeConfiguration(Path.Combine(appPath, "HL7Service.exe")));

                dgvSettings.Rows.Clear();
                foreach (KeyValueConfigurationElement setting in _settings.InitialConfig.AppSettings.Settings)
                {
                    dgvSettings.Rows.Add(setting.Key, setting.Value);
                }
                dgvRemoteApplications.DataSource = new BindingList<RemoteApplicationElement>(_settings.Remote_Applications_List);
                // the application's own attributes, not those that every configuration element has
                foreach (DataGridViewColumn column in dgvRemoteApplications.Columns)
                {
                    column.Visible = typeof(RemoteApplicationElement).GetProperty(column.DataPropertyName).DeclaringType == typeof(RemoteApplicationElement);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "HL7 Service Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                dgvSettings.EndEdit();
                dgvRemoteApplications.EndEdit();
                foreach (DataGridViewRow row in dgvSettings.Rows)
                {
                    _settings.InitialConfig.AppSettings.Settings[(string)row.Cells[0].Value].Value = Convert.ToString(row.Cells[1].Value);
                }
                _settings.Save();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "HL7 Service Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnViewLog_Click(object sender, EventArgs e)
        {
            new LogEventForm().ShowDialog(this);
        }
    }
}
