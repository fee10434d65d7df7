/*
 * Lists the given triggers of one table and shows the selected one's creation script. The action
 * button drops the selected trigger; in edit mode it then creates it again from the edited script,
 * and in delete mode it removes it from the list. Database errors are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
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
		private System.Windows.Forms.ListBox lbTriggers;
		private System.Windows.Forms.TextBox txtScript;
		private CommonControls.HL7IconButton btnAction;
		private CommonControls.HL7IconButton btnClose;

		public EditTriggerForm(string TblName, List<Trigger> Triggers, bool EditMode)
		{
			InitializeComponent();
			_TblName = TblName;
			_EditMode = EditMode;
			this.Text = (EditMode ? "Edit" : "Delete") + " queue triggers of " + TblName;
			this.txtScript.ReadOnly = !EditMode;
			this.btnAction.Text = EditMode ? "Save" : "Delete";
			foreach (Trigger tr in Triggers)
				lbTriggers.Items.Add(tr);
			// Setting the index raises SelectedIndexChanged, which fills the script box; with no
			// triggers nothing is selected and the box stays empty.
			if (lbTriggers.Items.Count > 0)
				lbTriggers.SelectedIndex = 0;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lbTriggers = new System.Windows.Forms.ListBox();
			this.txtScript = new System.Windows.Forms.TextBox();
			this.btnAction = new CommonControls.HL7IconButton();
			this.btnClose = new CommonControls.HL7IconButton();
			this.SuspendLayout();
			// 
			// lbTriggers
			// 
			this.lbTriggers.DisplayMember = "TriggerName";
			this.lbTriggers.Location = new System.Drawing.Point(10, 10);
			this.lbTriggers.Name = "lbTriggers";
			this.lbTriggers.Size = new System.Drawing.Size(180, 300);
			this.lbTriggers.SelectedIndexChanged += new System.EventHandler(this.lbTriggers_SelectedIndexChanged);
			// 
			// txtScript
			// 
			this.txtScript.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.txtScript.Location = new System.Drawing.Point(200, 10);
			this.txtScript.Multiline = true;
			this.txtScript.Name = "txtScript";
			this.txtScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtScript.Size = new System.Drawing.Size(430, 300);
			this.txtScript.WordWrap = false;
			// 
			// btnAction
			// 
			this.btnAction.Location = new System.Drawing.Point(470, 325);
			this.btnAction.Name = "btnAction";
			this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(555, 325);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			// 
			// EditTriggerForm
			// 
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(640, 360);
			this.Controls.Add(this.lbTriggers);
			this.Controls.Add(this.txtScript);
			this.Controls.Add(this.btnAction);
			this.Controls.Add(this.btnClose);
			this.Name = "EditTriggerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void lbTriggers_SelectedIndexChanged(object sender, EventArgs e)
		{
			Trigger tr = lbTriggers.SelectedItem as Trigger;
			txtScript.Text = tr != null ? tr.CreateText : "";
		}

		private void btnAction_Click(object sender, EventArgs e)
		{
			Trigger tr = lbTriggers.SelectedItem as Trigger;
			// With nothing selected, for example after the last trigger was deleted, the button
			// does nothing.
			if (tr == null)
				return;
			try
			{
				// Both modes drop first; edit mode then creates the trigger under the same name,
				// so saving replaces it with the box's text.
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
