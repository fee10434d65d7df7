namespace HL7MappingApplication
{
    partial class CreateTriggerForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateTriggerForm));
            this.txtScript = new System.Windows.Forms.TextBox();
            this.btnSave = new CommonControls.HL7IconButton();
            this.btnCopy = new CommonControls.HL7IconButton();
            this.btnCancel = new CommonControls.HL7IconButton();
            this.btnCreate = new CommonControls.HL7IconButton();
            this.saveScriptDialog = new System.Windows.Forms.SaveFileDialog();
            this.cmbColumns = new CommonControls.HL7ComboBox();
            this.cbGetType = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtScript
            // 
            this.txtScript.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtScript.BackColor = System.Drawing.Color.White;
            this.txtScript.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtScript.Location = new System.Drawing.Point(3, 47);
            this.txtScript.Margin = new System.Windows.Forms.Padding(2);
            this.txtScript.Multiline = true;
            this.txtScript.Name = "txtScript";
            this.txtScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtScript.Size = new System.Drawing.Size(436, 329);
            this.txtScript.TabIndex = 0;
            this.txtScript.Text = resources.GetString("txtScript.Text");
            this.txtScript.WordWrap = false;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.FlatAppearance.BorderSize = 0;
            this.btnSave.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnSave.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.btnSave.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.Location = new System.Drawing.Point(235, 382);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(115, 26);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Save to file";
            this.btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCopy.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnCopy.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCopy.FlatAppearance.BorderSize = 0;
            this.btnCopy.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnCopy.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCopy.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.btnCopy.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnCopy.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCopy.Location = new System.Drawing.Point(119, 382);
            this.btnCopy.Margin = new System.Windows.Forms.Padding(2);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(115, 26);
            this.btnCopy.TabIndex = 2;
            this.btnCopy.Text = "Copy to clipboard";
            this.btnCopy.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCopy.UseVisualStyleBackColor = false;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.btnCancel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(384, 382);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 26);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Close";
            this.btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnCreate
            // 
            this.btnCreate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCreate.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
            this.btnCreate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCreate.FlatAppearance.BorderSize = 0;
            this.btnCreate.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
            this.btnCreate.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.btnCreate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCreate.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.btnCreate.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.btnCreate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCreate.Location = new System.Drawing.Point(3, 382);
            this.btnCreate.Margin = new System.Windows.Forms.Padding(2);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(115, 26);
            this.btnCreate.TabIndex = 1;
            this.btnCreate.Text = "Create";
            this.btnCreate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCreate.UseVisualStyleBackColor = false;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // saveScriptDialog
            // 
            this.saveScriptDialog.Filter = "SQL script files (*.sql)|*.sql";
            this.saveScriptDialog.Title = "Select / create XML file to save mapping";
            // 
            // cmbColumns
            // 
            this.cmbColumns.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmbColumns.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbColumns.DropDownHeight = 300;
            this.cmbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbColumns.Enabled = false;
            this.cmbColumns.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.cmbColumns.ForeColor = System.Drawing.Color.White;
            this.cmbColumns.FormattingEnabled = true;
            this.cmbColumns.GetItemValuesHandler = null;
            this.cmbColumns.IntegralHeight = false;
            this.cmbColumns.Location = new System.Drawing.Point(183, 12);
            this.cmbColumns.Name = "cmbColumns";
            this.cmbColumns.Size = new System.Drawing.Size(255, 21);
            this.cmbColumns.TabIndex = 8;
            // 
            // cbGetType
            // 
            this.cbGetType.AutoSize = true;
            this.cbGetType.Location = new System.Drawing.Point(5, 14);
            this.cbGetType.Name = "cbGetType";
            this.cbGetType.Size = new System.Drawing.Size(180, 18);
            this.cbGetType.TabIndex = 9;
            this.cbGetType.Text = "Get event type from the column:";
            this.cbGetType.UseVisualStyleBackColor = true;
            this.cbGetType.CheckedChanged += new System.EventHandler(this.cbGetType_CheckedChanged);
            // 
            // CreateTriggerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.ClientSize = new System.Drawing.Size(444, 412);
            this.Controls.Add(this.cmbColumns);
            this.Controls.Add(this.cbGetType);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.txtScript);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "CreateTriggerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create trigger for outbound message";
            this.Load += new System.EventHandler(this.CreateTriggerForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtScript;
        private CommonControls.HL7IconButton btnSave;
        private CommonControls.HL7IconButton btnCopy;
        private CommonControls.HL7IconButton btnCancel;
        private CommonControls.HL7IconButton btnCreate;
        private System.Windows.Forms.SaveFileDialog saveScriptDialog;
        private CommonControls.HL7ComboBox cmbColumns;
        private System.Windows.Forms.CheckBox cbGetType;
    }
}
