namespace HL7ServiceConfiguration
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblEvalMessage = new System.Windows.Forms.Label();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tpSettings = new System.Windows.Forms.TabPage();
            this.dgvSettings = new System.Windows.Forms.DataGridView();
            this.colKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tpRemoteApplications = new System.Windows.Forms.TabPage();
            this.dgvRemoteApplications = new System.Windows.Forms.DataGridView();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.tabMain.SuspendLayout();
            this.tpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).BeginInit();
            this.tpRemoteApplications.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRemoteApplications)).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblEvalMessage
            // 
            this.lblEvalMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblEvalMessage.ForeColor = System.Drawing.Color.DarkRed;
            this.lblEvalMessage.Name = "lblEvalMessage";
            this.lblEvalMessage.Size = new System.Drawing.Size(760, 24);
            this.lblEvalMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tpSettings);
            this.tabMain.Controls.Add(this.tpRemoteApplications);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.TabIndex = 0;
            // 
            // tpSettings
            // 
            this.tpSettings.Controls.Add(this.dgvSettings);
            this.tpSettings.Name = "tpSettings";
            this.tpSettings.Text = "Service settings";
            // 
            // dgvSettings
            // 
            this.dgvSettings.AllowUserToAddRows = false;
            this.dgvSettings.AllowUserToDeleteRows = false;
            this.dgvSettings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colKey,
            this.colValue});
            this.dgvSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSettings.Name = "dgvSettings";
            this.dgvSettings.RowHeadersVisible = false;
            // 
            // colKey
            // 
            this.colKey.HeaderText = "Setting";
            this.colKey.Name = "colKey";
            this.colKey.ReadOnly = true;
            // 
            // colValue
            // 
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            // 
            // tpRemoteApplications
            // 
            this.tpRemoteApplications.Controls.Add(this.dgvRemoteApplications);
            this.tpRemoteApplications.Name = "tpRemoteApplications";
            this.tpRemoteApplications.Text = "Remote applications";
            // 
            // dgvRemoteApplications
            // 
            this.dgvRemoteApplications.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRemoteApplications.Name = "dgvRemoteApplications";
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnViewLog);
            this.pnlButtons.Controls.Add(this.btnSave);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(760, 40);
            // 
            // btnViewLog
            // 
            this.btnViewLog.Location = new System.Drawing.Point(8, 8);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new System.Drawing.Size(120, 25);
            this.btnViewLog.TabIndex = 1;
            this.btnViewLog.Text = "View Events Log";
            this.btnViewLog.Click += new System.EventHandler(this.btnViewLog_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSave.Location = new System.Drawing.Point(672, 8);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 25);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.lblEvalMessage);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HL7 Service Configuration";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.tabMain.ResumeLayout(false);
            this.tpSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).EndInit();
            this.tpRemoteApplications.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRemoteApplications)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblEvalMessage;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tpSettings;
        private System.Windows.Forms.DataGridView dgvSettings;
        private System.Windows.Forms.DataGridViewTextBoxColumn colKey;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.TabPage tpRemoteApplications;
        private System.Windows.Forms.DataGridView dgvRemoteApplications;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.Button btnSave;
    }
}
