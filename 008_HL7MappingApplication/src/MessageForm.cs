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
		private Label lblText;

		public MessageForm(string Caption, string Text, MessageMode Mode, bool YesNo, bool Unused)
		{
			this.Text = Caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			BackColor = HL7UIDefinitions.FormBackColor;
			ClientSize = new Size(420, 160);
			Panel pnlMode = new Panel { Dock = DockStyle.Left, Width = 8 };
			pnlMode.BackColor = Mode == MessageMode.Error ? HL7UIDefinitions.MessageInvalid :
				Mode == MessageMode.OK ? HL7UIDefinitions.MessageValid : HL7UIDefinitions.CaptionBackground;
			lblText = new Label { Text = Text, Location = new Point(20, 12), Size = new Size(390, 100), Font = new Font("Arial", 9F) };
			Controls.Add(lblText);
			Controls.Add(pnlMode);
			if (YesNo)
			{
				AcceptButton = AddButton("Yes", DialogResult.Yes, 250);
				CancelButton = AddButton("No", DialogResult.No, 335);
			}
			else
				AcceptButton = CancelButton = AddButton("OK", DialogResult.OK, 335);
		}

		private HL7IconButton AddButton(string Text, DialogResult Result, int Left)
		{
			HL7IconButton btn = new HL7IconButton { Text = Text, DialogResult = Result, Location = new Point(Left, 122) };
			Controls.Add(btn);
			return btn;
		}
	}
}
