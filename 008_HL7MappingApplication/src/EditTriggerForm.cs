using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
	/// <summary>
	/// The queue triggers of a table: in edit mode a trigger's script is changed and created again,
	/// otherwise the chosen trigger is deleted.
	/// </summary>
	public class EditTriggerForm : Form
	{
		private string _TblName;
		private bool _EditMode;
		private ListBox lbTriggers;
		private TextBox txtScript;

		public EditTriggerForm(string TblName, List<Trigger> Triggers, bool EditMode)
		{
			_TblName = TblName;
			_EditMode = EditMode;
			Text = (EditMode ? "Edit" : "Delete") + " queue triggers of " + TblName;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(640, 360);
			lbTriggers = new ListBox { Location = new Point(10, 10), Size = new Size(180, 300), DisplayMember = "TriggerName" };
			txtScript = new TextBox { Location = new Point(200, 10), Size = new Size(430, 300), Multiline = true, ScrollBars = ScrollBars.Both,
				WordWrap = false, ReadOnly = !EditMode, Font = new Font(FontFamily.GenericMonospace, 9F) };
			HL7IconButton btnAction = new HL7IconButton { Text = EditMode ? "Save" : "Delete", Location = new Point(470, 325) };
			HL7IconButton btnClose = new HL7IconButton { Text = "Close", Location = new Point(555, 325), DialogResult = DialogResult.Cancel };
			foreach (Trigger tr in Triggers)
				lbTriggers.Items.Add(tr);
			lbTriggers.SelectedIndexChanged += delegate
			{
				Trigger tr = lbTriggers.SelectedItem as Trigger;
				txtScript.Text = tr != null ? tr.CreateText : "";
			};
			btnAction.Click += btnAction_Click;
			Controls.AddRange(new Control[] { lbTriggers, txtScript, btnAction, btnClose });
			CancelButton = btnClose;
			if (lbTriggers.Items.Count > 0)
				lbTriggers.SelectedIndex = 0;
		}

		private void btnAction_Click(object sender, EventArgs e)
		{
			Trigger tr = lbTriggers.SelectedItem as Trigger;
			if (tr == null)
				return;
			try
			{
				DBService.DropTrigger(_TblName, tr.TriggerName);
				if (_EditMode)
				{
					DBService.CreateTrigger(_TblName, tr.TriggerName, txtScript.Text);
					AppInfo.ShowMessageForm("Saved successfully!", "Edit queue trigger", MessageMode.OK, false, false);
				}
				else
					lbTriggers.Items.Remove(tr);
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "HL7 Mapper error", MessageMode.Error, false, false);
			}
		}
	}
}
