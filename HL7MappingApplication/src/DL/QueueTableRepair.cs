/*
 * Shows the provider's script for recreating the named queue table in a read-only box, and runs
 * the recreation through DBService when Run is clicked. The connection string, provider and table
 * name are kept from the constructor for that call. On success it reports and closes; on an
 * exception it shows the message and stays open.
 */
using System;
using System.Windows.Forms;
using DAL;
using HL7MappingApplication.BL;

namespace HL7MappingApplication.DL
{
	/// <summary>
	/// Shows the script that creates the queue table anew for the provider, and runs it.
	/// </summary>
	public class QueueTableRepair : Form
	{
		private string _ConnectionString, _ProviderName, _QueueTableName;
		private System.Windows.Forms.TextBox txtScript;
		private System.Windows.Forms.Label lblWarning;
		private CommonControls.HL7IconButton btnRepair;
		private CommonControls.HL7IconButton btnClose;

		public QueueTableRepair(string ConnectionString, string ProviderName, string QueueTableName)
		{
			InitializeComponent();
			_ConnectionString = ConnectionString;
			_ProviderName = ProviderName;
			_QueueTableName = QueueTableName;
			this.Text = "Create or repair the queue table " + QueueTableName;
			// Turns CRLF into LF and then every LF into CRLF, so the multiline box shows each line
			// on its own: "a\nb\r\nc" becomes "a\r\nb\r\nc".
			this.txtScript.Text = DBService.GetRepairQueueTableText(ProviderName, QueueTableName, true).Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.txtScript = new System.Windows.Forms.TextBox();
			this.lblWarning = new System.Windows.Forms.Label();
			this.btnRepair = new CommonControls.HL7IconButton();
			this.btnClose = new CommonControls.HL7IconButton();
			this.SuspendLayout();
			// 
			// txtScript
			// 
			this.txtScript.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.txtScript.Location = new System.Drawing.Point(10, 10);
			this.txtScript.Multiline = true;
			this.txtScript.Name = "txtScript";
			this.txtScript.ReadOnly = true;
			this.txtScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtScript.Size = new System.Drawing.Size(540, 300);
			this.txtScript.WordWrap = false;
			// 
			// lblWarning
			// 
			this.lblWarning.AutoSize = true;
			this.lblWarning.Location = new System.Drawing.Point(10, 322);
			this.lblWarning.Name = "lblWarning";
			this.lblWarning.Text = "The table is dropped and created again: its rows are lost.";
			// 
			// btnRepair
			// 
			this.btnRepair.Location = new System.Drawing.Point(390, 325);
			this.btnRepair.Name = "btnRepair";
			this.btnRepair.Text = "Run";
			this.btnRepair.Click += new System.EventHandler(this.btnRepair_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(475, 325);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			// 
			// QueueTableRepair
			// 
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(560, 360);
			this.Controls.Add(this.txtScript);
			this.Controls.Add(this.lblWarning);
			this.Controls.Add(this.btnRepair);
			this.Controls.Add(this.btnClose);
			this.Name = "QueueTableRepair";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void btnRepair_Click(object sender, EventArgs e)
		{
			try
			{
				DBService.RepairQueueTable(_ConnectionString, _ProviderName, _QueueTableName);
				AppInfo.ShowMessageForm("The queue table " + _QueueTableName + " was created.", "Queue table", MessageMode.OK, false, false);
				Close();
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
			}
		}
	}
}
