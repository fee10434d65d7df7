/*
 * A WinForms user control that shows a caption row above a scrolling panel of rule rows. It keeps
 * the _rules list in step with the rows docked in pnlContainer. Select, delete and update requests
 * go to the handlers passed to Init and to the parent MainFrm. For the outbound direction it also
 * shows a start point, filled by dragging a MessageNodeInfo onto it, and response and ACK options
 * stored in AppInfo.CurrentRules. Init wires everything up; LoadStartPoint and SetResponseInfo
 * then copy saved values into the controls, and UpdateRulesFromTextBoxes writes edits back.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.BL;
using HL7MappingApplication.Properties;

#endregion

namespace HL7MappingApplication.Components
{
	/// <summary>
	/// Lists the mapping rules under a caption row and, for the outbound direction, shows the DB
	/// table and field that start an outbound message build, plus the response and ACK options.
	/// </summary>
	public class MessageRulesList : UserControl
	{
		#region Members

		/// <summary>
		///   Event handlers for select rules in the list
		/// </summary>
		private SelectRulesInTheListHandler _SelectRulesInTheListHandler;

		/// <summary>
		///   Event handler for deleting a rule from the list
		/// </summary>
		private DeleteRuleHandler _DeleteRuleHandler;

		/// <summary>
		///   Event handler for updating a rule
		/// </summary>
		private UpdateRuleHandler _UpdateRuleHandler;

		/// <summary>
		///   Parent form
		/// </summary>
		private MainFrm _parForm;

		/// <summary>
		/// Rows in the order they were added, matching their docking order in pnlContainer. It is
		/// null until Init runs with AddCaptions or InsertRule first creates it; DeleteRule,
		/// DeleteAllRulesByTable and CheckTablesInList iterate it without a null check.
		/// </summary>
		private List<OneRulePresentation> _rules;

		/// <summary>
		/// Set by HideUpperControls and cleared by ShowUpperControls; when true, ResizeAll leaves
		/// the start-point controls where they are.
		/// </summary>
		private bool _HideOutboundControls;

		#endregion

		#region Properties

		/// <summary>
		/// These three handler properties are read-only and are assigned only in Init.
		/// </summary>
		public SelectRulesInTheListHandler SelectRulesInTheListParent
		{
			get { return _SelectRulesInTheListHandler; }
		}

		public DeleteRuleHandler DeleteRuleParent
		{
			get { return _DeleteRuleHandler; }
		}

		public UpdateRuleHandler UpdateRuleParent
		{
			get { return _UpdateRuleHandler; }
		}

		public MainFrm ParForm
		{
			get { return _parForm; }
		}

		#endregion

		public MessageRulesList()
		{
			InitializeComponent();
		}

		#region Public methods

		/// <summary>
		/// Returns false and leaves every ref argument unchanged when no start table is set;
		/// MessTypeFldName is never assigned here.
		/// </summary>
		public bool GetStartPoint(ref string TblName, ref string FldName, ref string MessTypeFldName)
		{
			if (txtStartTable.Text == "")
			{
				return false;
			}
			TblName = txtStartTable.Text;
			FldName = txtStartField.Text;
			return true;
		}

		/// <summary>
		/// Enables Delete only while at least one row is marked. It dereferences _rules, so callers
		/// must create the list first.
		/// </summary>
		private void RefreshList()
		{
			if (_rules.Count > 0)
			{
				btnDeleteRules.Enabled = HasRulesSelectedForDeletion();
			}
			else
			{
				btnDeleteRules.Enabled = false;
			}
		}

		#endregion

		/// <summary>
		/// Used for non-outbound rules. Both this and ShowUpperControls reset the strip height to
		/// 30; only the shown state is re-laid out by ResizeAll.
		/// </summary>
		public void HideUpperControls()
		{
			pnlStartPoint.Height = 30;
			lblStartValues.Visible = false;
			txtStartTable.Visible = false;
			txtStartField.Visible = false;
			pnlAddInfo.Visible = false;
			_HideOutboundControls = true;
		}

		public void ShowUpperControls()
		{
			pnlStartPoint.Height = 30;
			lblStartValues.Visible = true;
			txtStartTable.Visible = true;
			txtStartField.Visible = true;
			pnlAddInfo.Visible = true;
			_HideOutboundControls = false;
		}

		/// <summary>
		/// Rebuilds the caption first, then each row.
		/// </summary>
		public void RestructureMessageControls()
		{
			CaptionRulePresentation.RestructureMessageControls();
			if (_rules != null)
			{
				foreach (OneRulePresentation rulePres in _rules)
				{
					rulePres.RestructureMessageControls();
				}
			}
		}

		/// <summary>
		/// The caption is resized before the rows because each row sizes itself against it.
		/// Exceptions are swallowed so the start-point layout below still runs.
		/// </summary>
		public void ResizeAll(int NewWIdth)
		{
			try
			{
				pnlContainer.Width = NewWIdth;
				CaptionRulePresentation.ResizeComp(NewWIdth);
				if (_rules != null)
				{
					foreach (OneRulePresentation rulePres in _rules)
					{
						rulePres.ResizeComp(CaptionRulePresentation, NewWIdth);
					}
				}
			}
			catch (Exception)
			{
			}

			if (!_HideOutboundControls)
			{
				//place start point controls depending on form's width
				txtStartTable.Left = lblStartValues.Left + lblStartValues.Width;
				txtStartField.Left = txtStartTable.Left + txtStartTable.Width - 1;
				pnlAddInfo.Width = 600;
				btnOpenACKMapping.Left = 1;
				chbMapACK.Left = 130;
				lblResp.Left = 240;
				chbResp.Left = 345;
				cbEvTypes.Left = 405;
				btnGotoResp.Left = 495;
				btnGotoResp.Width = 100;
				// The panel is right-aligned. With the designer sizes, txtStartTable.Left = 83 +
				// 272 = 355 and txtStartField.Left = 355 + 127 - 1 = 481, so the field ends at
				// 608. At a strip width of 672, the 64 pixels left over are less than 600, so the
				// else branch drops the panel to a second row (Top 25, height 50). At a width of
				// 1300, 692 > 600, so it stays on the first row and the strip shrinks to 27.
				pnlAddInfo.Left = pnlStartPoint.Width - pnlAddInfo.Width;
				if (pnlAddInfo.Width < pnlStartPoint.Width - (txtStartField.Left + txtStartField.Width))
				{
					//small width
					pnlStartPoint.Height = 27;
					pnlAddInfo.Top = 0;
				}
				else
				{
					//big width
					pnlStartPoint.Height = 50;
					pnlAddInfo.Top = 25;
				}
			}
		}

		private void btnDeleteRules_Click(object sender, EventArgs e)
		{
			if (!HasRulesSelectedForDeletion())
			{
				return;
			}
			if (AppInfo.ShowMessageForm(Resources.DeleteWarning, "Delete rule/rules", MessageMode.Question, true, false) ==
			    DialogResult.Yes)
			{
				// Walks from the end so the remaining indices stay valid if the handler removes
				// the row from _rules, for example through DeleteRule.
				for (int j = _rules.Count - 1; j >= 0; j--)
				{
					if (_rules[j].Selected)
					{
						if (DeleteRuleParent != null)
						{
							DeleteRuleParent(_rules[j].Rule, true, true);
						}
					}
				}
			}
		}

		private bool HasRulesSelectedForDeletion()
		{
			if (_rules != null && _rules.Count > 0)
			{
				for (int j = _rules.Count - 1; j >= 0; j--)
				{
					if (_rules[j].Selected)
					{
						return true;
					}
				}
			}
			return false;
		}


		#region Public methods

		/// <summary>
		/// AddCaptions only creates an empty list; when it is false, _rules keeps its current
		/// value, null at first, until InsertRule creates it.
		/// </summary>
		public void Init(MainFrm ParForm, bool AddCaptions, SelectRulesInTheListHandler pSelectRulesInTheListHandler,
		                 DeleteRuleHandler pDeleteRuleHandler, UpdateRuleHandler pUpdateRuleHandler)
		{
			CaptionRulePresentation.SetRulesCaptionControl(this);
			_SelectRulesInTheListHandler = pSelectRulesInTheListHandler;
			_DeleteRuleHandler = pDeleteRuleHandler;
			_UpdateRuleHandler = pUpdateRuleHandler;
			_parForm = ParForm;
			if (AddCaptions)
			{
				_rules = new List<OneRulePresentation>();
			}
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				ShowUpperControls();
			}
			else
			{
				HideUpperControls();
			}

			// The list is filled and cleared before the handlers below are attached, so these
			// assignments do not mark the form as edited.
			cbEvTypes.DataSource = AppInfo.eveTypesParser.GetCopyOfTypes();
			cbEvTypes.SelectedIndex = -1;

			chbResp.CheckedChanged += new EventHandler(chbResp_CheckedChanged);
			cbEvTypes.SelectedIndexChanged += new EventHandler(cbEvTypes_SelectedIndexChanged);
			chbMapACK.CheckedChanged += new EventHandler(chbMapACK_CheckedChanged);
		}

		/// <summary>
		/// Non-outbound rules leave the text boxes untouched. An invalid saved start point is shown
		/// in LightCoral.
		/// </summary>
		public void LoadStartPoint()
		{
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				txtStartTable.Text = AppInfo.CurrentRules.StartTable;
				txtStartField.Text = AppInfo.CurrentRules.StartField;
				if (AppInfo.CurrentRules.IsStartPointValid)
				{
					txtStartTable.BackColor = Color.White;
					txtStartField.BackColor = Color.White;
				}
				else
				{
					txtStartTable.BackColor = Color.LightCoral;
					txtStartField.BackColor = Color.LightCoral;
				}
			}
		}

		public void UpdateRulesFromTextBoxes()
		{
			if (_rules != null)
			{
				foreach (OneRulePresentation rulePres in _rules)
				{
					rulePres.UpdateRuleFromTextBoxes();
				}
			}
			// Each row pushes its own edits into its rule before the response choice is written.
			UpdateResponseInfoFromControl();
		}

		/// <summary>
		/// While the box is checked, a null selection or an ACK type keeps the previous Response
		/// value; unchecking clears it to "".
		/// </summary>
		public void UpdateResponseInfoFromControl()
		{
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				if (chbResp.Checked)
				{
					if (cbEvTypes.SelectedItem != null && !cbEvTypes.SelectedItem.ToString().Contains("ACK"))
					{
						AppInfo.CurrentRules.Response = cbEvTypes.SelectedItem.ToString();
					}
				}
				else
				{
					AppInfo.CurrentRules.Response = "";
				}
			}
		}

		/// <summary>
		/// Handlers are detached around the programmatic changes so loading saved values does not
		/// mark the form as edited. Empty saved values leave the controls as they are; ClearRules
		/// is what unchecks them.
		/// </summary>
		public void SetResponseInfo()
		{
			chbResp.Visible = true;
			cbEvTypes.Visible = true;
			lblResp.Visible = true;
			btnGotoResp.Visible = true;
			lblResp.Text = "Wait for response      of type";
			if (AppInfo.CurrentRules.Response != "")
			{
				chbResp.CheckedChanged -= chbResp_CheckedChanged;
				cbEvTypes.SelectedIndexChanged -= cbEvTypes_SelectedIndexChanged;
				chbResp.Checked = true;
				cbEvTypes.SelectedItem = AppInfo.CurrentRules.Response;
				chbResp.CheckedChanged += chbResp_CheckedChanged;
				cbEvTypes.SelectedIndexChanged += cbEvTypes_SelectedIndexChanged;
				btnGotoResp.Enabled = true;
			}
			if (AppInfo.CurrentRules.ACKMappingEvent != "")
			{
				chbMapACK.CheckedChanged -= chbMapACK_CheckedChanged;
				chbMapACK.Checked = true;
				chbMapACK.CheckedChanged += chbMapACK_CheckedChanged;
				btnOpenACKMapping.Enabled = true;
			}
		}

		/// <summary>
		/// Selects locally first, then lets the parent form sync its other views using SourceList
		/// as the source.
		/// </summary>
		public void RuleSelected(MsgRule rule)
		{
			SelectRulesInTheList(rule, SelectionSource.SourceList);
			if (_parForm != null)
			{
				_parForm.SelectRulesInTheList(rule, SelectionSource.SourceList);
			}
		}

		/// <summary>
		/// Several rows can match. For example, a Table selection on table T and field F selects
		/// every row mapped to T.F, including rows with different message fields. Each match is
		/// scrolled into view, so the last one stays visible.
		/// </summary>
		public void SelectRulesInTheList(MsgRule rule, SelectionSource ByWhat)
		{
			UnselectAll();
			if (_rules != null && rule != null)
			{
				bool Selected = false;
				foreach (OneRulePresentation rulePres in _rules)
				{
					Selected = false;
					if (ByWhat == SelectionSource.Message)
					{
						if (rulePres.Rule.Alias == rule.Alias && rulePres.Rule.Segment == rule.Segment &&
						    rulePres.Rule.MessageField == rule.MessageField)
						{
							Selected = true;
						}
					}
					else if (ByWhat == SelectionSource.Table)
					{
						if (rulePres.Rule.TableName == rule.TableName && rulePres.Rule.TableField == rule.TableField)
						{
							Selected = true;
						}
					}
					else if (MsgRule.IsEqual(rulePres.Rule, rule))
					{
						Selected = true;
					}
					if (Selected)
					{
						rulePres.ToggleSelection(true);
						pnlContainer.ScrollControlIntoView(rulePres);
					}
				}
			}
		}

		/// <summary>
		/// AddRule is called with a null rule from the Add button to create an empty row.
		/// </summary>
		public OneRulePresentation AddRule(MsgRule rule, bool SelectAdded)
		{
			if (_rules != null)
			{
				foreach (OneRulePresentation rulePres in _rules)
				{
					rulePres.HideBottomLine();
				}
			}
			// Alternates row shading by position. With 3 existing rows, 3 % 2 != 0, so the fourth
			// row gets isEven = false; the first row is even.
			bool isEven = true;
			if (_rules != null && _rules.Count > 0)
			{
				isEven = _rules.Count%2 == 0;
			}
			OneRulePresentation rulePresentation = new OneRulePresentation(rule, this, isEven);
			InsertRule(rulePresentation, true);
			// Controls.Add places the row at the back of the z-order, which docks it above the
			// others. Bringing it to the front makes it dock last, at the bottom.
			rulePresentation.BringToFront();
			RefreshList();

			rulePresentation.ResizeComp(CaptionRulePresentation, Width);

			if (SelectAdded)
			{
				UnselectAll();
				rulePresentation.ToggleSelection(true);
				pnlContainer.ScrollControlIntoView(rulePresentation);
			}
			return rulePresentation;
		}

		private void UnselectAll()
		{
			if (_rules != null)
			{
				foreach (OneRulePresentation rulePres in _rules)
				{
					rulePres.ToggleSelection(false);
				}
			}
		}

		/// <summary>
		/// Marks or unmarks every row for deletion.
		/// </summary>
		public void SwitchAllSelectionForDeletingRules(bool Select)
		{
			if (_rules != null && _rules.Count > 0)
			{
				for (int i = _rules.Count - 1; i >= 0; i--)
				{
					_rules[i].SwitchSelectionForDelete(Select);
				}
			}
		}

		/// <summary>
		/// Unlike RefreshList, this also works while _rules is null.
		/// </summary>
		public void SetDeleteButtonState()
		{
			if (HasRulesSelectedForDeletion())
			{
				btnDeleteRules.Enabled = true;
			}
			else
			{
				btnDeleteRules.Enabled = false;
			}
		}

		/// <summary>
		/// The row is docked into the panel even when addToList is false; only then is it left out
		/// of _rules.
		/// </summary>
		private void InsertRule(OneRulePresentation rulePres, bool addToList)
		{
			rulePres.Dock = DockStyle.Top;
			pnlContainer.Controls.Add(rulePres);
			if (addToList)
			{
				if (_rules == null)
				{
					_rules = new List<OneRulePresentation>();
				}
				_rules.Add(rulePres);
			}
			RefreshList();
		}

		/// <summary>
		/// The response and ACK controls are reset before the null check, so they are cleared even
		/// when there is no list.
		/// </summary>
		public void ClearRules(bool ClearAppInfo = true)
		{
			btnDeleteRules.Enabled = false;
			chbResp.Checked = false;
			chbMapACK.Checked = false;
			cbEvTypes.SelectedIndex = -1;
			if (_rules == null)
			{
				return;
			}
			// Runs backwards because RemoveRulePresentation removes from _rules.
			for (int i = _rules.Count - 1; i >= 0; i--)
			{
				RemoveRulePresentation(_rules[i]);
			}
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				ShowUpperControls();
			}
			else
			{
				HideUpperControls();
			}
			txtStartTable.Text = "";
			txtStartField.Text = "";
			txtStartTable.BackColor = Color.White;
			txtStartField.BackColor = Color.White;
			// With ClearAppInfo false, the start point in AppInfo.CurrentRules is kept while the
			// text boxes are emptied. An empty start point counts as valid.
			if (ClearAppInfo)
			{
				AppInfo.CurrentRules.StartTable = "";
				AppInfo.CurrentRules.StartField = "";
				AppInfo.CurrentRules.IsStartPointValid = true;
			}
			RefreshList();
		}

		/// <summary>
		/// Removes only the first matching row. The break is required because removing from _rules
		/// inside foreach would make the next iteration throw.
		/// </summary>
		public void DeleteRule(MsgRule rule)
		{
			bool found = false;
			foreach (OneRulePresentation rulePres in _rules)
			{
				if (MsgRule.IsEqual(rulePres.Rule, rule))
				{
					RemoveRulePresentation(rulePres);
					RefreshList();
					found = true;
					break;
				}
			}
			// AddRule hides the bottom line on earlier rows, so the new last row gets it back.
			if (found)
			{
				if (_rules != null && _rules.Count > 0)
				{
					_rules[_rules.Count - 1].ShowBottomLine();
				}
			}
		}

		/// <summary>
		/// Removes every row with the same table and field. The start point is cleared when its
		/// table matches, whatever its field.
		/// </summary>
		public void DeleteAllRulesByTable(MsgRule rule)
		{
			for (int i = _rules.Count - 1; i >= 0; i--)
			{
				if (_rules[i].Rule.TableName == rule.TableName && _rules[i].Rule.TableField == rule.TableField)
				{
					RemoveRulePresentation(_rules[i]);
				}
			}
			RefreshList();
			if (txtStartTable.Text == rule.TableName)
			{
				//start point was removed
				txtStartTable.Text = "";
				txtStartField.Text = "";
				txtStartTable.BackColor = Color.White;
				txtStartField.BackColor = Color.White;
				AppInfo.CurrentRules.StartTable = "";
				AppInfo.CurrentRules.StartField = "";
				AppInfo.CurrentRules.IsStartPointValid = true;
			}
		}

		/// <summary>
		/// Fails on the first row that is invalid for the database or the message. For outbound, the
		/// start point is checked against the database only when both table and field are set.
		/// </summary>
		public bool AllIsValid()
		{
			if (_rules != null)
			{
				foreach (OneRulePresentation rulePres in _rules)
				{
					if (!rulePres.DBValid || !rulePres.MsgValid)
					{
						return false;
					}
				}
			}
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				if (txtStartField.Text != "" && txtStartTable.Text != "")
				{
					// The database is queried only after every row has passed.
					return DBService.IsStartPointValid(txtStartTable.Text, txtStartField.Text);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the rule of the first other row mapped to the same table and field, or null. The
		/// reference check keeps a row from matching itself.
		/// </summary>
		public MsgRule CheckTablesInList(OneRulePresentation rulePres, MsgRule ToCheck)
		{
			foreach (OneRulePresentation other in _rules)
			{
				if (other != rulePres && other.Rule.TableName == ToCheck.TableName && other.Rule.TableField == ToCheck.TableField)
				{
					return other.Rule;
				}
			}
			return null;
		}

		/// <summary>
		/// Disposing the row also removes it from pnlContainer.Controls, so no separate Remove is
		/// needed.
		/// </summary>
		private void RemoveRulePresentation(OneRulePresentation rulePres)
		{
			_rules.Remove(rulePres);
			rulePres.Dispose();
		}

		#endregion

		#region UI events

		private void btnAddRule_Click(object sender, EventArgs e)
		{
			AddRule(null, true);
		}

		/// <summary>
		/// Every drag shows Move whatever it carries; the data type is checked only in
		/// Start_DragDrop.
		/// </summary>
		private void pnlContainer_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Start_DragDrop handles drops on both start text boxes and the label. Dropping the same
		/// table and field again does nothing.
		/// </summary>
		private void Start_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof (MessageNodeInfo)))
			{
				MessageNodeInfo ni = (MessageNodeInfo) e.Data.GetData(typeof (MessageNodeInfo));
				if (ni != null)
				{
					if (txtStartTable.Text != ni.RuleInfo.TableName || txtStartField.Text != ni.RuleInfo.TableField)
					{
						if (txtStartTable.Text != "")
						{
							//remove old trigger
							AppInfo.ListOfTriggersToDelete.Add(AppInfo.BuildTriggerName(txtStartTable.Text, txtStartField.Text));
						}

						//keep old start table
						string oldStart = txtStartTable.Text;

						txtStartTable.Text = ni.RuleInfo.TableName;
						txtStartField.Text = ni.RuleInfo.TableField;

						AppInfo.CurrentRules.StartTable = ni.RuleInfo.TableName;
						AppInfo.CurrentRules.StartField = ni.RuleInfo.TableField;
						AppInfo.CurrentRules.IsStartPointValid = true;

						txtStartTable.BackColor = Color.White;
						txtStartField.BackColor = Color.White;

						if (_parForm != null)
						{
							_parForm.SynchronizeOutputStartData(oldStart, txtStartTable.Text);
							_parForm.SetEditedSavedValues(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only marks the form as edited; Response is written later by
		/// UpdateResponseInfoFromControl.
		/// </summary>
		private void chbResp_CheckedChanged(object sender, EventArgs e)
		{
			btnGotoResp.Enabled = chbResp.Checked;
			if (_parForm != null)
			{
				_parForm.SetEditedSavedValues(true);
			}
		}

		/// <summary>
		/// Unlike the response, MapACK is written to the current rules immediately.
		/// </summary>
		private void chbMapACK_CheckedChanged(object sender, EventArgs e)
		{
			btnOpenACKMapping.Enabled = chbMapACK.Checked;
			AppInfo.CurrentRules.MapACK = chbMapACK.Checked;
			if (_parForm != null)
			{
				_parForm.SetEditedSavedValues(true);
			}
		}

		/// <summary>
		/// Uses the same ACK exclusion as UpdateResponseInfoFromControl.
		/// </summary>
		private void btnGotoResp_Click(object sender, EventArgs e)
		{
			if (cbEvTypes.SelectedItem == null || cbEvTypes.SelectedItem.ToString().Contains("ACK"))
			{
				AppInfo.ShowMessageForm(Resources.NotValidResponse, "Error", MessageMode.Error, false, false);
				return;
			}
			if (_parForm != null)
			{
				_parForm.SwitchToInboundResponse(cbEvTypes.SelectedItem.ToString(), AppInfo.CurrentEventType);
			}
		}

		private void cbEvTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_parForm != null)
			{
				_parForm.SetEditedSavedValues(true);
			}
		}

		/// <summary>
		/// ShowDialog does not dispose the form, hence the explicit Dispose. Only a non-canceled
		/// dialog marks the form as edited.
		/// </summary>
		private void btnOpenACKMapping_Click(object sender, EventArgs e)
		{
			ACKMappingForm frm = new ACKMappingForm(AppInfo.CurrentEventType);
			frm.ShowDialog();

			if (!frm.Canceled)
			{
				if (_parForm != null)
				{
					_parForm.SetEditedSavedValues(true);
				}
			}
			frm.Dispose();
		}

		#endregion

		#region Designer

		private IContainer components;
		private Panel panel1;
		private OpenFileDialog ofd;
		private ToolTip tt;
		private Panel pnlStartPoint;
		private Label lblStartValues;
		private TextBox txtStartField;
		private TextBox txtStartTable;
		/// <summary>
		/// Created with the parameterless constructor and marked valid for both database and
		/// message; rows size themselves against it in ResizeAll and AddRule.
		/// </summary>
		private OneRulePresentation CaptionRulePresentation;
		private Panel pnlCaption;
		private Label lblResp;
		private CheckBox chbResp;
		private Button btnGotoResp;
		private HL7ComboBox cbEvTypes;
		private Button btnOpenACKMapping;
		private CheckBox chbMapACK;
		private Panel pnlAddInfo;
		/// <summary>
		/// Holds the rule rows docked to the top; AutoScroll lets ScrollControlIntoView reach rows
		/// below the visible area.
		/// </summary>
		private Panel pnlContainer;
		private HL7IconButton btnDeleteRules;

		/// <summary>
		/// components holds only the tooltip; the rows are disposed by base.Dispose as child
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Controls are added in reverse, so panel1, added last, docks at the top. It is followed
		/// by the start strip, the caption, and the container docked left, matching the Y locations
		/// 0, 2, 52 and 82.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof (MessageRulesList));
			panel1 = new Panel();
			ofd = new OpenFileDialog();
			tt = new ToolTip(components);
			txtStartField = new TextBox();
			txtStartTable = new TextBox();
			pnlStartPoint = new Panel();
			btnDeleteRules = new HL7IconButton();
			pnlAddInfo = new Panel();
			btnGotoResp = new Button();
			cbEvTypes = new HL7ComboBox();
			chbResp = new CheckBox();
			btnOpenACKMapping = new Button();
			chbMapACK = new CheckBox();
			lblResp = new Label();
			lblStartValues = new Label();
			pnlCaption = new Panel();
			CaptionRulePresentation = new OneRulePresentation();
			pnlContainer = new Panel();
			pnlStartPoint.SuspendLayout();
			pnlAddInfo.SuspendLayout();
			pnlCaption.SuspendLayout();
			SuspendLayout();
			// 
			// panel1
			// 
			panel1.AllowDrop = true;
			panel1.Dock = DockStyle.Top;
			panel1.Location = new Point(0, 0);
			panel1.Margin = new Padding(2);
			panel1.Name = "panel1";
			panel1.Size = new Size(672, 2);
			panel1.TabIndex = 1;
			panel1.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// ofd
			// 
			ofd.Filter = "HL7 files (*.hl7)|*.hl7";
			ofd.Title = "Select HL7 message file to test";
			// 
			// txtStartField
			// 
			txtStartField.AllowDrop = true;
			txtStartField.BackColor = Color.White;
			txtStartField.BorderStyle = BorderStyle.FixedSingle;
			txtStartField.Location = new Point(493, 1);
			txtStartField.Name = "txtStartField";
			txtStartField.ReadOnly = true;
			txtStartField.Size = new Size(127, 20);
			txtStartField.TabIndex = 2;
			tt.SetToolTip(txtStartField, "DB table and field which insertion must give a start to outbound message build.");
			txtStartField.DragDrop += new DragEventHandler(Start_DragDrop);
			txtStartField.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// txtStartTable
			// 
			txtStartTable.AllowDrop = true;
			txtStartTable.BackColor = Color.White;
			txtStartTable.BorderStyle = BorderStyle.FixedSingle;
			txtStartTable.Location = new Point(367, 1);
			txtStartTable.Name = "txtStartTable";
			txtStartTable.ReadOnly = true;
			txtStartTable.Size = new Size(127, 20);
			txtStartTable.TabIndex = 1;
			tt.SetToolTip(txtStartTable, "DB table and field which insertion must give a start to outbound message build.");
			txtStartTable.DragDrop += new DragEventHandler(Start_DragDrop);
			txtStartTable.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// pnlStartPoint
			// 
			pnlStartPoint.BackColor = Color.White;
			pnlStartPoint.Controls.Add(btnDeleteRules);
			pnlStartPoint.Controls.Add(pnlAddInfo);
			pnlStartPoint.Controls.Add(lblStartValues);
			pnlStartPoint.Controls.Add(txtStartField);
			pnlStartPoint.Controls.Add(txtStartTable);
			pnlStartPoint.Dock = DockStyle.Top;
			pnlStartPoint.Location = new Point(0, 2);
			pnlStartPoint.Name = "pnlStartPoint";
			pnlStartPoint.Size = new Size(672, 50);
			pnlStartPoint.TabIndex = 3;
			pnlStartPoint.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// btnDeleteRules
			// 
			btnDeleteRules.BackColor = Color.FromArgb(212, 212, 212);
			btnDeleteRules.Cursor = Cursors.Hand;
			btnDeleteRules.Enabled = false;
			btnDeleteRules.FlatAppearance.BorderSize = 0;
			btnDeleteRules.FlatAppearance.MouseDownBackColor = Color.FromArgb(196, 196, 196);
			btnDeleteRules.FlatAppearance.MouseOverBackColor = Color.FromArgb(204, 204, 204);
			btnDeleteRules.FlatStyle = FlatStyle.Flat;
			btnDeleteRules.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
			btnDeleteRules.ForeColor = Color.FromArgb(51, 51, 51);
			btnDeleteRules.Image = ((Image) (resources.GetObject("btnDeleteRules.Image")));
			btnDeleteRules.ImageAlign = ContentAlignment.MiddleLeft;
			btnDeleteRules.Location = new Point(3, 0);
			btnDeleteRules.Name = "btnDeleteRules";
			btnDeleteRules.Padding = new Padding(5, 0, 0, 0);
			btnDeleteRules.Size = new Size(74, 23);
			btnDeleteRules.TabIndex = 27;
			btnDeleteRules.Text = "  Delete";
			btnDeleteRules.TextImageRelation = TextImageRelation.ImageBeforeText;
			btnDeleteRules.UseVisualStyleBackColor = false;
			btnDeleteRules.Click += new EventHandler(btnDeleteRules_Click);
			btnDeleteRules.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// pnlAddInfo
			// 
			pnlAddInfo.BackColor = Color.White;
			pnlAddInfo.Controls.Add(btnGotoResp);
			pnlAddInfo.Controls.Add(cbEvTypes);
			pnlAddInfo.Controls.Add(chbResp);
			pnlAddInfo.Controls.Add(btnOpenACKMapping);
			pnlAddInfo.Controls.Add(chbMapACK);
			pnlAddInfo.Controls.Add(lblResp);
			pnlAddInfo.Location = new Point(81, 25);
			pnlAddInfo.Name = "pnlAddInfo";
			pnlAddInfo.Size = new Size(588, 23);
			pnlAddInfo.TabIndex = 25;
			// 
			// btnGotoResp
			// 
			btnGotoResp.BackColor = Color.FromArgb(212, 212, 212);
			btnGotoResp.Enabled = false;
			btnGotoResp.FlatAppearance.BorderSize = 0;
			btnGotoResp.FlatAppearance.MouseDownBackColor = Color.FromArgb(196, 196, 196);
			btnGotoResp.FlatAppearance.MouseOverBackColor = Color.FromArgb(204, 204, 204);
			btnGotoResp.FlatStyle = FlatStyle.Flat;
			btnGotoResp.Location = new Point(478, 0);
			btnGotoResp.Name = "btnGotoResp";
			btnGotoResp.Size = new Size(90, 21);
			btnGotoResp.TabIndex = 22;
			btnGotoResp.Text = "Go to response";
			btnGotoResp.UseVisualStyleBackColor = false;
			btnGotoResp.Click += new EventHandler(btnGotoResp_Click);
			// 
			// cbEvTypes
			// 
			cbEvTypes.DrawMode = DrawMode.OwnerDrawVariable;
			cbEvTypes.DropDownStyle = ComboBoxStyle.DropDownList;
			cbEvTypes.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (204)));
			cbEvTypes.ForeColor = Color.White;
			cbEvTypes.FormattingEnabled = true;
			cbEvTypes.GetItemValuesHandler = null;
			cbEvTypes.Location = new Point(403, 2);
			cbEvTypes.Name = "cbEvTypes";
			cbEvTypes.Size = new Size(71, 21);
			cbEvTypes.TabIndex = 5;
			// 
			// chbResp
			// 
			chbResp.AutoSize = true;
			chbResp.Location = new Point(335, 4);
			chbResp.Name = "chbResp";
			chbResp.Size = new Size(15, 14);
			chbResp.TabIndex = 4;
			chbResp.UseVisualStyleBackColor = true;
			// 
			// btnOpenACKMapping
			// 
			btnOpenACKMapping.BackColor = Color.FromArgb(212, 212, 212);
			btnOpenACKMapping.Enabled = false;
			btnOpenACKMapping.FlatAppearance.BorderSize = 0;
			btnOpenACKMapping.FlatAppearance.MouseDownBackColor = Color.FromArgb(196, 196, 196);
			btnOpenACKMapping.FlatAppearance.MouseOverBackColor = Color.FromArgb(204, 204, 204);
			btnOpenACKMapping.FlatStyle = FlatStyle.Flat;
			btnOpenACKMapping.ForeColor = Color.Black;
			btnOpenACKMapping.Location = new Point(3, 0);
			btnOpenACKMapping.Name = "btnOpenACKMapping";
			btnOpenACKMapping.Size = new Size(109, 21);
			btnOpenACKMapping.TabIndex = 24;
			btnOpenACKMapping.Text = "Open ACK mapping";
			btnOpenACKMapping.UseVisualStyleBackColor = false;
			btnOpenACKMapping.Click += new EventHandler(btnOpenACKMapping_Click);
			// 
			// chbMapACK
			// 
			chbMapACK.AutoSize = true;
			chbMapACK.Location = new Point(115, 3);
			chbMapACK.Name = "chbMapACK";
			chbMapACK.Size = new Size(101, 17);
			chbMapACK.TabIndex = 23;
			chbMapACK.Text = "Map ACK to DB";
			chbMapACK.UseVisualStyleBackColor = true;
			// 
			// lblResp
			// 
			lblResp.AllowDrop = true;
			lblResp.AutoSize = true;
			lblResp.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (204)));
			lblResp.Location = new Point(230, 4);
			lblResp.Name = "lblResp";
			lblResp.Size = new Size(162, 14);
			lblResp.TabIndex = 3;
			lblResp.Text = "Wait for response      of type";
			lblResp.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblStartValues
			// 
			lblStartValues.AllowDrop = true;
			lblStartValues.AutoSize = true;
			lblStartValues.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (204)));
			lblStartValues.Location = new Point(83, 5);
			lblStartValues.Name = "lblStartValues";
			lblStartValues.Size = new Size(272, 14);
			lblStartValues.TabIndex = 0;
			lblStartValues.Text = "Start message building from this DB table / field:";
			lblStartValues.TextAlign = ContentAlignment.MiddleLeft;
			lblStartValues.DragDrop += new DragEventHandler(Start_DragDrop);
			lblStartValues.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// pnlCaption
			// 
			pnlCaption.BackColor = Color.White;
			pnlCaption.Controls.Add(CaptionRulePresentation);
			pnlCaption.Dock = DockStyle.Top;
			pnlCaption.Location = new Point(0, 52);
			pnlCaption.Name = "pnlCaption";
			pnlCaption.Size = new Size(672, 30);
			pnlCaption.TabIndex = 4;
			// 
			// CaptionRulePresentation
			// 
			CaptionRulePresentation.AllowDrop = true;
			CaptionRulePresentation.BackColor = Color.FromArgb(80, 115, 142);
			CaptionRulePresentation.DBValid = true;
			CaptionRulePresentation.Location = new Point(0, 1);
			CaptionRulePresentation.Margin = new Padding(0);
			CaptionRulePresentation.MsgValid = true;
			CaptionRulePresentation.Name = "CaptionRulePresentation";
			CaptionRulePresentation.Size = new Size(650, 30);
			CaptionRulePresentation.TabIndex = 3;
			// 
			// pnlContainer
			// 
			pnlContainer.AutoScroll = true;
			pnlContainer.Dock = DockStyle.Left;
			pnlContainer.Location = new Point(0, 82);
			pnlContainer.Margin = new Padding(2);
			pnlContainer.Name = "pnlContainer";
			pnlContainer.Size = new Size(672, 80);
			pnlContainer.TabIndex = 2;
			pnlContainer.DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			// 
			// MessageRulesList
			// 
			AllowDrop = true;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			AutoScroll = true;
			BackColor = Color.White;
			Controls.Add(pnlContainer);
			Controls.Add(pnlCaption);
			Controls.Add(pnlStartPoint);
			Controls.Add(panel1);
			Margin = new Padding(2);
			Name = "MessageRulesList";
			Size = new Size(672, 162);
			DragEnter += new DragEventHandler(pnlContainer_DragEnter);
			pnlStartPoint.ResumeLayout(false);
			pnlStartPoint.PerformLayout();
			pnlAddInfo.ResumeLayout(false);
			pnlAddInfo.PerformLayout();
			pnlCaption.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion
	}
}
