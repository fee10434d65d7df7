namespace HL7MappingApplication
{
    partial class ConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.gbProviders = new System.Windows.Forms.GroupBox();
            this.rbSQLite = new System.Windows.Forms.RadioButton();
            this.rbMySQL = new System.Windows.Forms.RadioButton();
            this.rbMSSQL = new System.Windows.Forms.RadioButton();
            this.txtSegmentSeparator = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnBuiltIn = new CommonControls.HL7IconButton();
            this.lblQueue = new System.Windows.Forms.Label();
            this.chbInboundRollback = new System.Windows.Forms.CheckBox();
            this.btnWizard = new CommonControls.HL7IconButton();
            this.cbMessageConfiguratuionVersions = new CommonControls.HL7ComboBox();
            this.btnCheckConnection = new CommonControls.HL7IconButton();
            this.button1 = new CommonControls.HL7IconButton();
            this.label13 = new System.Windows.Forms.Label();
            this.chbUseLast = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtRulePath = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.txtConnectionString = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblRegister = new System.Windows.Forms.Label();
            this.btnSave = new CommonControls.HL7IconButton();
            this.btnCancel = new CommonControls.HL7IconButton();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.tmr = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.openSQLiteDB = new System.Windows.Forms.OpenFileDialog();
            this.panel1.SuspendLayout();
            this.gbProviders.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.gbProviders);
            this.panel1.Controls.Add(this.txtSegmentSeparator);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.btnBuiltIn);
            this.panel1.Controls.Add(this.lblQueue);
            this.panel1.Controls.Add(this.chbInboundRollback);
            this.panel1.Controls.Add(this.btnWizard);
            this.panel1.Controls.Add(this.cbMessageConfiguratuionVersions);
            this.panel1.Controls.Add(this.btnCheckConnection);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.label13);
            this.panel1.Controls.Add(this.chbUseLast);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.txtRulePath);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.txtConnectionString);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(424, 355);
            this.panel1.TabIndex = 0;
            // 
            // gbProviders
            // 
            this.gbProviders.Controls.Add(this.rbSQLite);
            this.gbProviders.Controls.Add(this.rbMySQL);
            this.gbProviders.Controls.Add(this.rbMSSQL);
            this.gbProviders.Location = new System.Drawing.Point(108, 10);
            this.gbProviders.Name = "gbProviders";
            this.gbProviders.Size = new System.Drawing.Size(238, 25);
            this.gbProviders.TabIndex = 1;
            this.gbProviders.TabStop = false;
            // 
            // rbSQLite
            // 
            this.rbSQLite.AutoSize = true;
            this.rbSQLite.BackColor = System.Drawing.Color.Transparent;
            this.rbSQLite.Location = new System.Drawing.Point(139, 6);
            this.rbSQLite.Name = "rbSQLite";
            this.rbSQLite.Size = new System.Drawing.Size(57, 18);
            this.rbSQLite.TabIndex = 2;
            this.rbSQLite.Tag = "SQLite";
            this.rbSQLite.Text = "SQLite";
            this.toolTip.SetToolTip(this.rbSQLite, "Set SQLite Data Base as mapping source");
            this.rbSQLite.UseVisualStyleBackColor = false;
            this.rbSQLite.Click += new System.EventHandler(this.rbSQLite_Click);
            // 
            // rbMySQL
            // 
            this.rbMySQL.AutoSize = true;
            this.rbMySQL.BackColor = System.Drawing.Color.Transparent;
            this.rbMySQL.Location = new System.Drawing.Point(73, 6);
            this.rbMySQL.Name = "rbMySQL";
            this.rbMySQL.Size = new System.Drawing.Size(60, 18);
            this.rbMySQL.TabIndex = 1;
            this.rbMySQL.Tag = "mysql";
            this.rbMySQL.Text = "MySQL";
            this.toolTip.SetToolTip(this.rbMySQL, "Set MySQL Data Base as mapping source");
            this.rbMySQL.UseVisualStyleBackColor = false;
            this.rbMySQL.Click += new System.EventHandler(this.rbMySQL_Click);
            // 
            // rbMSSQL
            // 
            this.rbMSSQL.AutoSize = true;
            this.rbMSSQL.BackColor = System.Drawing.Color.Transparent;
            this.rbMSSQL.Checked = true;
            this.rbMSSQL.Location = new System.Drawing.Point(7, 6);
            this.rbMSSQL.Name = "rbMSSQL";
            this.rbMSSQL.Size = new System.Drawing.Size(61, 18);
            this.rbMSSQL.TabIndex = 0;
            this.rbMSSQL.TabStop = true;
            this.rbMSSQL.Tag = "System.Data.SqlClient";
            this.rbMSSQL.Text = "MSSQL";
            this.toolTip.SetToolTip(this.rbMSSQL, "Set MSSQL Data Base as mapping source");
            this.rbMSSQL.UseVisualStyleBackColor = false;
            this.rbMSSQL.Click += new System.EventHandler(this.rbMSSQL_Click);
            // 
            // txtSegmentSeparator
            // 
            this.txtSegmentSeparator.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtSegmentSeparator.Location = new System.Drawing.Point(169, 274);
            this.txtSegmentSeparator.Margin = new System.Windows.Forms.Padding(2);
            this.txtSegmentSeparator.Name = "txtSegmentSeparator";
            this.txtSegmentSeparator.Size = new System.Drawing.Size(95, 20);
            this.txtSegmentSeparator.TabIndex = 10;
            this.txtSegmentSeparator.Text = "0xD";
            this.toolTip.SetToolTip(this.txtSegmentSeparator, "Use this text box to set the characters combination (Hexadecimal notation) to use as segment separator. ");
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(70, 279);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(99, 14);
            this.label4.TabIndex = 165;
            this.label4.Text = "Segment separator";
            // 
            // btnBuiltIn
            // 
            this.btnBuiltIn.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnBuiltIn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBuiltIn.FlatAppearance.BorderSize = 0;
            this.btnBuiltIn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnBuiltIn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnBuiltIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBuiltIn.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBuiltIn.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnBuiltIn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBuiltIn.Location = new System.Drawing.Point(332, 120);
            this.btnBuiltIn.Margin = new System.Windows.Forms.Padding(2);
            this.btnBuiltIn.Name = "btnBuiltIn";
            this.btnBuiltIn.Size = new System.Drawing.Size(87, 53);
            this.btnBuiltIn.TabIndex = 6;
            this.btnBuiltIn.Text = "Connect mapping to built-in DB";
            this.btnBuiltIn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBuiltIn.UseVisualStyleBackColor = false;
            this.btnBuiltIn.Visible = false;
            this.btnBuiltIn.Click += new System.EventHandler(this.btnBuiltIn_Click);
            // 
            // lblQueue
            // 
            this.lblQueue.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblQueue.Location = new System.Drawing.Point(9, 128);
            this.lblQueue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblQueue.Name = "lblQueue";
            this.lblQueue.Size = new System.Drawing.Size(337, 16);
            this.lblQueue.TabIndex = 5;
            this.lblQueue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblQueue, "Open pop-up screen allowing to create HL7_QUEUE table in the current DB");
            this.lblQueue.Visible = false;
            this.lblQueue.Click += new System.EventHandler(this.lblQueue_Click);
            // 
            // chbInboundRollback
            // 
            this.chbInboundRollback.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbInboundRollback.AutoSize = true;
            this.chbInboundRollback.Checked = true;
            this.chbInboundRollback.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbInboundRollback.Location = new System.Drawing.Point(9, 327);
            this.chbInboundRollback.Margin = new System.Windows.Forms.Padding(2);
            this.chbInboundRollback.Name = "chbInboundRollback";
            this.chbInboundRollback.Size = new System.Drawing.Size(128, 18);
            this.chbInboundRollback.TabIndex = 12;
            this.chbInboundRollback.Text = "Rollback inbound test";
            this.toolTip.SetToolTip(this.chbInboundRollback, "If checked, inbound message data will be removed from Data Base after the test");
            this.chbInboundRollback.UseVisualStyleBackColor = true;
            // 
            // btnWizard
            // 
            this.btnWizard.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnWizard.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnWizard.FlatAppearance.BorderSize = 0;
            this.btnWizard.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnWizard.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnWizard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWizard.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnWizard.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnWizard.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWizard.Location = new System.Drawing.Point(332, 79);
            this.btnWizard.Margin = new System.Windows.Forms.Padding(2);
            this.btnWizard.Name = "btnWizard";
            this.btnWizard.Size = new System.Drawing.Size(87, 39);
            this.btnWizard.TabIndex = 4;
            this.btnWizard.Text = "Connection Wizard";
            this.btnWizard.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip.SetToolTip(this.btnWizard, "Run UDL connection wizard (MSSQL) or select SQLite Data Base file");
            this.btnWizard.UseVisualStyleBackColor = false;
            this.btnWizard.Click += new System.EventHandler(this.btnWizard_Click);
            // 
            // cbMessageConfiguratuionVersions
            // 
            this.cbMessageConfiguratuionVersions.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cbMessageConfiguratuionVersions.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbMessageConfiguratuionVersions.DropDownHeight = 200;
            this.cbMessageConfiguratuionVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMessageConfiguratuionVersions.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbMessageConfiguratuionVersions.ForeColor = System.Drawing.Color.White;
            this.cbMessageConfiguratuionVersions.FormattingEnabled = true;
            this.cbMessageConfiguratuionVersions.GetItemValuesHandler = null;
            this.cbMessageConfiguratuionVersions.IntegralHeight = false;
            this.cbMessageConfiguratuionVersions.Location = new System.Drawing.Point(169, 243);
            this.cbMessageConfiguratuionVersions.Margin = new System.Windows.Forms.Padding(2);
            this.cbMessageConfiguratuionVersions.Name = "cbMessageConfiguratuionVersions";
            this.cbMessageConfiguratuionVersions.Size = new System.Drawing.Size(95, 21);
            this.cbMessageConfiguratuionVersions.TabIndex = 9;
            this.toolTip.SetToolTip(this.cbMessageConfiguratuionVersions, "The message and segment definision version to use. \r\nYou can edit these files to add fields to segments and change the messages structure.");
            // 
            // btnCheckConnection
            // 
            this.btnCheckConnection.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnCheckConnection.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCheckConnection.FlatAppearance.BorderSize = 0;
            this.btnCheckConnection.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnCheckConnection.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnCheckConnection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCheckConnection.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnCheckConnection.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnCheckConnection.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCheckConnection.Location = new System.Drawing.Point(332, 38);
            this.btnCheckConnection.Margin = new System.Windows.Forms.Padding(2);
            this.btnCheckConnection.Name = "btnCheckConnection";
            this.btnCheckConnection.Size = new System.Drawing.Size(87, 39);
            this.btnCheckConnection.TabIndex = 3;
            this.btnCheckConnection.Text = "Check Connection";
            this.btnCheckConnection.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip.SetToolTip(this.btnCheckConnection, "Try to open connection to Data Base");
            this.btnCheckConnection.UseVisualStyleBackColor = false;
            this.btnCheckConnection.Click += new System.EventHandler(this.btnCheckConnection_Click);
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.button1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.button1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.Location = new System.Drawing.Point(333, 204);
            this.button1.Margin = new System.Windows.Forms.Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(86, 27);
            this.button1.TabIndex = 8;
            this.button1.Text = "Browse";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip.SetToolTip(this.button1, "Select the path to rule files");
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label13
            // 
            this.label13.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(8, 246);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(162, 14);
            this.label13.TabIndex = 27;
            this.label13.Text = "Message configuratuion version";
            // 
            // chbUseLast
            // 
            this.chbUseLast.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chbUseLast.AutoSize = true;
            this.chbUseLast.Checked = true;
            this.chbUseLast.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbUseLast.Location = new System.Drawing.Point(10, 306);
            this.chbUseLast.Margin = new System.Windows.Forms.Padding(2);
            this.chbUseLast.Name = "chbUseLast";
            this.chbUseLast.Size = new System.Drawing.Size(280, 18);
            this.chbUseLast.TabIndex = 11;
            this.chbUseLast.Text = "Load last edited XML mapping file on application start";
            this.toolTip.SetToolTip(this.chbUseLast, "If checked, all last settings (XML mapping file, mapping direction etc.) will be loaded on application start");
            this.chbUseLast.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 160);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 14);
            this.label3.TabIndex = 4;
            this.label3.Text = "Path to rules files";
            // 
            // txtRulePath
            // 
            this.txtRulePath.BackColor = System.Drawing.Color.White;
            this.txtRulePath.Location = new System.Drawing.Point(8, 179);
            this.txtRulePath.Margin = new System.Windows.Forms.Padding(2);
            this.txtRulePath.Multiline = true;
            this.txtRulePath.Name = "txtRulePath";
            this.txtRulePath.ReadOnly = true;
            this.txtRulePath.Size = new System.Drawing.Size(320, 52);
            this.txtRulePath.TabIndex = 7;
            this.toolTip.SetToolTip(this.txtRulePath, "Click \"Browse\" to change folder that contains message definitions files.");
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.DimGray;
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(2);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(422, 2);
            this.panel3.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 19);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 14);
            this.label1.TabIndex = 1;
            this.label1.Text = "Connection string";
            // 
            // txtConnectionString
            // 
            this.txtConnectionString.Location = new System.Drawing.Point(8, 38);
            this.txtConnectionString.Margin = new System.Windows.Forms.Padding(2);
            this.txtConnectionString.Multiline = true;
            this.txtConnectionString.Name = "txtConnectionString";
            this.txtConnectionString.Size = new System.Drawing.Size(320, 80);
            this.txtConnectionString.TabIndex = 2;
            this.toolTip.SetToolTip(this.txtConnectionString, resources.GetString("txtConnectionString.ToolTip"));
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.DimGray;
            this.panel2.Controls.Add(this.lblRegister);
            this.panel2.Controls.Add(this.btnSave);
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 355);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(424, 32);
            this.panel2.TabIndex = 1;
            // 
            // lblRegister
            // 
            this.lblRegister.BackColor = System.Drawing.Color.LightSalmon;
            this.lblRegister.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblRegister.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblRegister.Location = new System.Drawing.Point(9, 2);
            this.lblRegister.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblRegister.Name = "lblRegister";
            this.lblRegister.Size = new System.Drawing.Size(291, 26);
            this.lblRegister.TabIndex = 13;
            this.lblRegister.Text = "Evaluation Copy, Click to register";
            this.lblRegister.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblRegister, "Open registration screen");
            this.lblRegister.Click += new System.EventHandler(this.lblRegister_Click);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.FlatAppearance.BorderSize = 0;
            this.btnSave.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnSave.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnSave.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.Location = new System.Drawing.Point(364, 2);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(56, 26);
            this.btnSave.TabIndex = 15;
            this.btnSave.Text = "Save";
            this.btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip.SetToolTip(this.btnSave, "Save the configuration and then close the form");
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnCancel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(304, 2);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 26);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip.SetToolTip(this.btnCancel, "Close the configuration form without saving");
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // tmr
            // 
            this.tmr.Tick += new System.EventHandler(this.tmr_Tick);
            // 
            // openSQLiteDB
            // 
            this.openSQLiteDB.Filter = "DB files (*.db)|*.db|All files (*.*)|*.*";
            // 
            // ConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(424, 387);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HL7 Mapping configuration";
            this.Load += new System.EventHandler(this.ConfigurationForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.gbProviders.ResumeLayout(false);
            this.gbProviders.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private CommonControls.HL7IconButton btnSave;
        private CommonControls.HL7IconButton btnCancel;
        private System.Windows.Forms.TextBox txtConnectionString;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtRulePath;
        private System.Windows.Forms.CheckBox chbUseLast;
        private System.Windows.Forms.Label label13;
        private CommonControls.HL7IconButton button1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private CommonControls.HL7IconButton btnCheckConnection;
        private CommonControls.HL7ComboBox cbMessageConfiguratuionVersions;
        private CommonControls.HL7IconButton btnWizard;
        private System.Windows.Forms.Timer tmr;
        private System.Windows.Forms.CheckBox chbInboundRollback;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label lblQueue;
        private System.Windows.Forms.Label lblRegister;
        private CommonControls.HL7IconButton btnBuiltIn;
        private System.Windows.Forms.TextBox txtSegmentSeparator;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbProviders;
        private System.Windows.Forms.RadioButton rbMySQL;
        private System.Windows.Forms.RadioButton rbMSSQL;
        private System.Windows.Forms.RadioButton rbSQLite;
        private System.Windows.Forms.OpenFileDialog openSQLiteDB;
    }
}
