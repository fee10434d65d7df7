/*
 * Builds an outbound message for the current event type from a start-point value that the user
 * types, and shows it one segment per line. Any error clears the output and is shown in a message
 * box.
 */
using System;
using System.Windows.Forms;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
	/// <summary>
	/// Outbound test: builds the message of the current event type from the row whose start
	/// field holds the given value, and shows it.
	/// </summary>
	public class OutboundTestForm : Form
	{
		private System.Windows.Forms.Label lblStartField;
		private System.Windows.Forms.TextBox txtStartValue;
		private CommonControls.HL7IconButton btnBuild;
		private System.Windows.Forms.TextBox txtMessage;

		public OutboundTestForm()
		{
			InitializeComponent();
			this.Text = "Outbound test of " + AppInfo.CurrentEventType;
			this.lblStartField.Text = "Value of the start point field " + AppInfo.CurrentRules.StartTable + "." +
				AppInfo.CurrentRules.StartField + ":";
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblStartField = new System.Windows.Forms.Label();
			this.txtStartValue = new System.Windows.Forms.TextBox();
			this.btnBuild = new CommonControls.HL7IconButton();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblStartField
			// 
			this.lblStartField.AutoSize = true;
			this.lblStartField.Location = new System.Drawing.Point(10, 14);
			this.lblStartField.Name = "lblStartField";
			// 
			// txtStartValue
			// 
			this.txtStartValue.Location = new System.Drawing.Point(360, 10);
			this.txtStartValue.Name = "txtStartValue";
			this.txtStartValue.Size = new System.Drawing.Size(150, 20);
			// 
			// btnBuild
			// 
			this.btnBuild.Location = new System.Drawing.Point(520, 8);
			this.btnBuild.Name = "btnBuild";
			this.btnBuild.Text = "Build";
			this.btnBuild.Click += new System.EventHandler(this.btnBuild_Click);
			// 
			// txtMessage
			// 
			this.txtMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtMessage.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.txtMessage.Location = new System.Drawing.Point(10, 40);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMessage.Size = new System.Drawing.Size(620, 350);
			this.txtMessage.WordWrap = false;
			// 
			// OutboundTestForm
			// 
			this.AcceptButton = this.btnBuild;
			this.ClientSize = new System.Drawing.Size(640, 400);
			this.Controls.Add(this.lblStartField);
			this.Controls.Add(this.txtStartValue);
			this.Controls.Add(this.btnBuild);
			this.Controls.Add(this.txtMessage);
			this.Name = "OutboundTestForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void btnBuild_Click(object sender, EventArgs e)
		{
			try
			{
				string message = "";
				// Text that is empty, is not a whole number or is beyond the range of long makes
				// Convert.ToInt64 throw, and the catch below handles it.
				MessageHandling.TestOutboundRules(Convert.ToInt64(txtStartValue.Text), ref message);
				txtMessage.Text = message.Replace(MessageHandling.SegmentSeparator, "\r\n");
			}
			catch (Exception ex)
			{
				txtMessage.Text = "";
				AppInfo.ShowMessageForm(ex.Message, "Outbound test", MessageMode.Error, false, false);
			}
		}
	}
}
