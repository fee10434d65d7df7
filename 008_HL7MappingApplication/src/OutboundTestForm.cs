using System;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
	/// <summary>
	/// Outbound test: builds the message of the current event type from the row whose start
	/// field holds the given value, and shows it.
	/// </summary>
	public class OutboundTestForm : Form
	{
		private TextBox txtStartValue;
		private TextBox txtMessage;

		public OutboundTestForm()
		{
			Text = "Outbound test of " + AppInfo.CurrentEventType;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(640, 400);
			Controls.Add(new Label { Text = "Value of the start point field " + AppInfo.CurrentRules.StartTable + "." +
				AppInfo.CurrentRules.StartField + ":", Location = new Point(10, 14), AutoSize = true });
			txtStartValue = new TextBox { Location = new Point(360, 10), Width = 150 };
			HL7IconButton btnBuild = new HL7IconButton { Text = "Build", Location = new Point(520, 8) };
			txtMessage = new TextBox { Location = new Point(10, 40), Size = new Size(620, 350), Multiline = true, ReadOnly = true,
				ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9F),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
			btnBuild.Click += btnBuild_Click;
			Controls.AddRange(new Control[] { txtStartValue, btnBuild, txtMessage });
			AcceptButton = btnBuild;
		}

		private void btnBuild_Click(object sender, EventArgs e)
		{
			try
			{
				string message = "";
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
