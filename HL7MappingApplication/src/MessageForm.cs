/*
 * Defines the message kinds and a fixed-size dialog that shows a caption and a text, and marks the
 * kind by the colour of a strip on its left. It adds either OK or Yes and No buttons, each closing
 * the dialog with its own DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;
using CommonControls;

namespace HL7MappingApplication
{
	public enum MessageMode
	{
		OK,
		Error,
		Warning,
		Question
	}

	/// <summary>
	/// The editor's message box: a text with OK, or with Yes and No.
	/// </summary>
	public class MessageForm : Form
	{
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.Panel pnlMode;

		public MessageForm(string Caption, string Text, MessageMode Mode, bool YesNo, bool Unused)
		{
			InitializeComponent();
			this.Text = Caption;
			this.lblText.Text = Text;
			// Error and OK have their own colours; Warning and Question share the caption
			// background.
			this.pnlMode.BackColor = Mode == MessageMode.Error ? HL7UIDefinitions.MessageInvalid :
				Mode == MessageMode.OK ? HL7UIDefinitions.MessageValid : HL7UIDefinitions.CaptionBackground;
			if (YesNo)
			{
				AcceptButton = AddButton("Yes", DialogResult.Yes, 250);
				CancelButton = AddButton("No", DialogResult.No, 335);
			}
			else
			{
				AcceptButton = AddButton("OK", DialogResult.OK, 335);
				// With OK alone, Enter and Escape both return OK.
				CancelButton = AcceptButton;
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.pnlMode = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Font = new System.Drawing.Font("Arial", 9F);
			this.lblText.Location = new System.Drawing.Point(20, 12);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(390, 100);
			// 
			// pnlMode
			// 
			this.pnlMode.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlMode.Name = "pnlMode";
			this.pnlMode.Size = new System.Drawing.Size(8, 160);
			// 
			// MessageForm
			// 
			this.BackColor = CommonControls.HL7UIDefinitions.FormBackColor;
			this.ClientSize = new System.Drawing.Size(420, 160);
			this.Controls.Add(this.lblText);
			this.Controls.Add(this.pnlMode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion

		private HL7IconButton AddButton(string Text, DialogResult Result, int Left)
		{
			HL7IconButton btn = new HL7IconButton();
			btn.Text = Text;
			btn.DialogResult = Result;
			btn.Location = new Point(Left, 122);
			Controls.Add(btn);
			return btn;
		}
	}
}
