namespace HL7MappingApplication.Components
{
    partial class ACKMappingForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ACKMappingForm));
            this.spFirstlevel = new System.Windows.Forms.SplitContainer();
            this.spSecondLevel = new System.Windows.Forms.SplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblCaptionType = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.messageStructure = new HL7MappingApplication.Components.MessageStructure();
            this.DBStructure = new HL7MappingApplication.Components.DBStructure();
            this.messageRulesList = new HL7MappingApplication.Components.MessageRulesList();
            ((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).BeginInit();
            this.spFirstlevel.Panel1.SuspendLayout();
            this.spFirstlevel.Panel2.SuspendLayout();
            this.spFirstlevel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).BeginInit();
            this.spSecondLevel.Panel1.SuspendLayout();
            this.spSecondLevel.Panel2.SuspendLayout();
            this.spSecondLevel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // spFirstlevel
            // 
            this.spFirstlevel.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spFirstlevel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.spFirstlevel.Location = new System.Drawing.Point(0, 0);
            this.spFirstlevel.Margin = new System.Windows.Forms.Padding(0);
            this.spFirstlevel.Name = "spFirstlevel";
            this.spFirstlevel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spFirstlevel.Panel1
            // 
            this.spFirstlevel.Panel1.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Panel1.Controls.Add(this.spSecondLevel);
            // 
            // spFirstlevel.Panel2
            // 
            this.spFirstlevel.Panel2.BackColor = System.Drawing.Color.White;
            this.spFirstlevel.Panel2.Controls.Add(this.messageRulesList);
            this.spFirstlevel.Size = new System.Drawing.Size(992, 661);
            this.spFirstlevel.SplitterDistance = 467;
            this.spFirstlevel.SplitterWidth = 3;
            this.spFirstlevel.TabIndex = 25;
            // 
            // spSecondLevel
            // 
            this.spSecondLevel.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spSecondLevel.Location = new System.Drawing.Point(0, 0);
            this.spSecondLevel.Margin = new System.Windows.Forms.Padding(0);
            this.spSecondLevel.Name = "spSecondLevel";
            // 
            // spSecondLevel.Panel1
            // 
            this.spSecondLevel.Panel1.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Panel1.Controls.Add(this.messageStructure);
            // 
            // spSecondLevel.Panel2
            // 
            this.spSecondLevel.Panel2.BackColor = System.Drawing.Color.White;
            this.spSecondLevel.Panel2.Controls.Add(this.DBStructure);
            this.spSecondLevel.Size = new System.Drawing.Size(992, 467);
            this.spSecondLevel.SplitterDistance = 444;
            this.spSecondLevel.SplitterWidth = 3;
            this.spSecondLevel.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(115)))), ((int)(((byte)(142)))));
            this.panel2.Controls.Add(this.lblCaptionType);
            this.panel2.Controls.Add(this.btnSave);
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1000, 33);
            this.panel2.TabIndex = 26;
            // 
            // lblCaptionType
            // 
            this.lblCaptionType.AutoSize = true;
            this.lblCaptionType.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCaptionType.ForeColor = System.Drawing.Color.White;
            this.lblCaptionType.Location = new System.Drawing.Point(4, 10);
            this.lblCaptionType.Name = "lblCaptionType";
            this.lblCaptionType.Size = new System.Drawing.Size(52, 16);
            this.lblCaptionType.TabIndex = 3;
            this.lblCaptionType.Text = "label1";
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.FlatAppearance.BorderSize = 0;
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnSave.ForeColor = System.Drawing.Color.Black;
            this.btnSave.Location = new System.Drawing.Point(895, 6);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(70, 23);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
            this.btnCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnCancel.BackgroundImage")));
            this.btnCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnCancel.ForeColor = System.Drawing.Color.Black;
            this.btnCancel.Location = new System.Drawing.Point(971, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(23, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.spFirstlevel);
            this.panel3.Location = new System.Drawing.Point(4, 34);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(992, 661);
            this.panel3.TabIndex = 27;
            // 
            // messageStructure
            // 
            this.messageStructure.BackColor = System.Drawing.Color.White;
            this.messageStructure.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.messageStructure.ClearRulesParent = null;
            this.messageStructure.DirectionText = "";
            this.messageStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageStructure.LoadRulesForEventTypeParent = null;
            this.messageStructure.Location = new System.Drawing.Point(0, 0);
            this.messageStructure.Margin = new System.Windows.Forms.Padding(2);
            this.messageStructure.Name = "messageStructure";
            this.messageStructure.Size = new System.Drawing.Size(444, 467);
            this.messageStructure.TabIndex = 21;
            // 
            // DBStructure
            // 
            this.DBStructure.AllowDrop = true;
            this.DBStructure.BackColor = System.Drawing.Color.White;
            this.DBStructure.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DBStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DBStructure.Location = new System.Drawing.Point(0, 0);
            this.DBStructure.Margin = new System.Windows.Forms.Padding(2);
            this.DBStructure.Name = "DBStructure";
            this.DBStructure.Size = new System.Drawing.Size(545, 467);
            this.DBStructure.TabIndex = 22;
            // 
            // messageRulesList
            // 
            this.messageRulesList.AllowDrop = true;
            this.messageRulesList.AutoScroll = true;
            this.messageRulesList.BackColor = System.Drawing.Color.White;
            this.messageRulesList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageRulesList.Location = new System.Drawing.Point(0, 0);
            this.messageRulesList.Margin = new System.Windows.Forms.Padding(2);
            this.messageRulesList.Name = "messageRulesList";
            this.messageRulesList.Size = new System.Drawing.Size(992, 191);
            this.messageRulesList.TabIndex = 0;
            // 
            // ACKMappingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(115)))), ((int)(((byte)(142)))));
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ACKMappingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ACKMappingForm";
            this.Load += new System.EventHandler(this.ACKMappingForm_Load);
            this.spFirstlevel.Panel1.ResumeLayout(false);
            this.spFirstlevel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).EndInit();
            this.spFirstlevel.ResumeLayout(false);
            this.spSecondLevel.Panel1.ResumeLayout(false);
            this.spSecondLevel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).EndInit();
            this.spSecondLevel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer spFirstlevel;
        private System.Windows.Forms.SplitContainer spSecondLevel;
        private MessageStructure messageStructure;
        private DBStructure DBStructure;
        private MessageRulesList messageRulesList;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblCaptionType;
    }
}
