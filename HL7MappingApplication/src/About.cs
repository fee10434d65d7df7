/*
 * Dialog showing the editor's name and the version of the running assembly. OK is both the accept
 * and the cancel button, so Enter and Escape close it with DialogResult.OK.
 */
using System.Reflection;
using System.Windows.Forms;

namespace HL7MappingApplication
{
	/// <summary>
	/// Name and version of the mapping editor.
	/// </summary>
	public class About : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblVersion;
		private CommonControls.HL7IconButton btnOK;

		public About()
		{
			InitializeComponent();
			this.lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version +
				"\r\nMaps HL7 v2 and DICOM messages to database tables and back.";
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.btnOK = new CommonControls.HL7IconButton();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(15, 15);
			this.label1.Name = "label1";
			this.label1.Text = "HL7 Mapping application";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(15, 45);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(330, 40);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(270, 95);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(360, 130);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About HL7 Mapping application";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
