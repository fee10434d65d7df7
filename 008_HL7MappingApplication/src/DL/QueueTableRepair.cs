using System;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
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

		public QueueTableRepair(string ConnectionString, string ProviderName, string QueueTableName)
		{
			_ConnectionString = ConnectionString;
			_ProviderName = ProviderName;
			_QueueTableName = QueueTableName;
			Text = "Create or repair the queue table " + QueueTableName;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(560, 360);
			TextBox txtScript = new TextBox { Location = new Point(10, 10), Size = new Size(540, 300), Multiline = true, ReadOnly = true,
				ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9F),
				Text = DBService.GetRepairQueueTableText(ProviderName, QueueTableName, true).Replace("\r\n", "\n").Replace("\n", "\r\n") };
			Label lblWarning = new Label { Text = "The table is dropped and created again: its rows are lost.", Location = new Point(10, 322), AutoSize = true };
			HL7IconButton btnRepair = new HL7IconButton { Text = "Run", Location = new Point(390, 325) };
			HL7IconButton btnClose = new HL7IconButton { Text = "Close", Location = new Point(475, 325), DialogResult = DialogResult.Cancel };
			btnRepair.Click += btnRepair_Click;
			Controls.AddRange(new Control[] { txtScript, lblWarning, btnRepair, btnClose });
			CancelButton = btnClose;
		}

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
