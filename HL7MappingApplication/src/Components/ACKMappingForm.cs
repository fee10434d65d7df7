/*
 * Edits the ACK mapping rules for one outbound message type. On load the form snapshots the
 * current ACK event and rule list, then passes its own rule methods as handlers to the message
 * structure, DB structure and rules list controls, which call back into it as the user works. Each
 * rule change is sent to MessageHandling and mirrored in the three controls, so they show the same
 * set of rules. Cancel writes the snapshot back into AppInfo.CurrentRules and sets Canceled, while
 * Save only closes and keeps the edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HL7MAPPING;
using CommonControls;
using HL7MappingApplication.BL;
using HL7MappingApplication.Properties;

namespace HL7MappingApplication.Components
{
    public partial class ACKMappingForm : Form
    {
        /// <summary>
        /// Set only by the cancel button, so callers can check it after the form closes to know
        /// whether the edits should stand.
        /// </summary>
        private bool _Canceled = false;
        public bool Canceled
        {
            get { return _Canceled; }
        }

        /// <summary>
        /// Snapshot taken in Load, used by Cancel to restore and by LoadRulesForEventType to replay
        /// the rules when the original event is chosen again.
        /// </summary>
        private string _OriginalEventType;
        private List<MsgRule> _OriginalRules;

        public ACKMappingForm(string SourceType)
        {
            InitializeComponent();
            lblCaptionType.Text = "ACK mapping for outbound message of type " + SourceType;
        }

        /// <summary>
        /// Returns true only when the rule maps onto a message node and, for non-constant rules,
        /// onto the DB structure. A rule that fails is not removed: if it was added to the list,
        /// its row turns light coral and records which check failed. For example, a found node
        /// whose table cannot take the rule gives DBValid false and a false result.
        /// </summary>
        public bool AddRule(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded, bool RebuildOutputMessage = false)
        {
            bool DBValid = true, MsgValid = true;
            OneRulePresentation OneRule = null;
            if (AddToList)
                MessageHandling.AddACKRule(rule);
            if (ReloadList)
                OneRule = messageRulesList.AddRule(rule, SelectAdded);

            MessageNodeInfo Node = messageStructure.AddRule(rule, false);
            if (Node == null)
                MsgValid = false;
            else
            {
                // Constant rules have no table, so they are matched only against the message
                // structure.
                if ((rule.TableName != HL7Rules.ConstantName) && (!DBStructure.AddRule(Node)))
                    DBValid = false;
            }

            if (!MsgValid || !DBValid)
            {
                if (OneRule != null)
                {
                    OneRule.SetTextBoxesColor(Color.LightCoral);
                    OneRule.DBValid = DBValid;
                    OneRule.MsgValid = MsgValid;
                }
            }
            if (MsgValid)
                return DBValid;
            return false;
        }

        public void SelectRulesInTheList(MsgRule rule, SelectionSource ByWhat)
        {
            messageRulesList.SelectRulesInTheList(rule, ByWhat);
        }

        public void DeleteAllRulesByTable(MsgRule rule)
        {
            messageRulesList.DeleteAllRulesByTable(rule);
            messageStructure.DeleteAllRulesByTable(rule, AppInfo.CurrentRules.Rules);
            DBStructure.DeleteRule(rule);
            MessageHandling.DeleteAllACKRulesByTable(rule);
        }

        /// <summary>
        /// The store is updated first, while the rules list is touched only when ReloadList is set.
        /// </summary>
        public void DeleteRule(MsgRule rule, bool ReloadList, bool RebuildOutputMessage = false)
        {
            MessageHandling.DeleteACKRule(rule);
            if (ReloadList)
                messageRulesList.DeleteRule(rule);
            messageStructure.DeleteRule(rule, false);
            DBStructure.DeleteRule(rule);
        }

        public void ClearRules()
        {
            AppInfo.CurrentRules.ACKMappingRules.Clear();
            DBStructure.ResetDbStructure();
            messageRulesList.ClearRules(true);
            messageStructure.Reset();
        }

        /// <summary>
        /// An update is a delete followed by a re-add, so the new rule is checked the same way and
        /// always put back into the store, without being selected.
        /// </summary>
        public bool UpdateRule(MsgRule OldRule, MsgRule NewRule, bool ReloadList)
        {
            DeleteRule(OldRule, ReloadList);
            return AddRule(NewRule, ReloadList, true, false);
        }

        /// <summary>
        /// Clears the list and records the selected event. Saved rules are replayed only when the
        /// event equals the one present at load, so any other event starts empty. Missing tables
        /// are added before each rule, and all failures are gathered into one error message. The
        /// result is always null.
        /// </summary>
        public List<OpenedMessageFile> LoadRulesForEventType(List<MsgRule> rules, bool FromSourceSwitch, bool RebuildOutputMessage = false)
        {
            bool DBValid = true, MsgValid = true;
            // The DB pane stays hidden while tables and rules are rebuilt, and is shown again
            // afterwards.
            DBStructure.SetPaneVisibility(false);
            String Error = "";
            messageRulesList.ClearRules(true);
            AppInfo.CurrentRules.ACKMappingEvent = messageStructure.SelectedEventType;
            if (messageStructure.SelectedEventType == _OriginalEventType)
            {
                foreach (MsgRule rule in _OriginalRules)
                {
                    if (rule.TableName != HL7Rules.ConstantName && !DBStructure.TableExists(rule.TableName))
                    {
                        if (!DBStructure.AddTableToContainer(rule.TableName))
                            DBValid = false;
                    }
                    DBStructure.SetAllForeignKeysColor();
                    if (!AddRule(rule, true, true, false))
                        MsgValid = false;
                }
            }
            DBStructure.SetPaneVisibility(true);
            DBStructure.ScrollToNew();
            DBStructure.SetLayout(false);
            messageRulesList.HideUpperControls();
            if (!DBValid || !MsgValid)
            {
                if (!DBValid)
                    Error = Resources.DBStructureNotValid;
                if (!MsgValid)
                    Error = Error + "\r\n" + Resources.MsgStructureNotValidInbound;
                Error = Error + "\r\n" + Resources.RulesNotValid;
                AppInfo.ShowMessageForm(Error, "Error", MessageMode.Error, false, false);
            }
            return null;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // A fresh copy is stored, so later edits to the live list cannot change the snapshot.
            AppInfo.CurrentRules.ACKMappingEvent = _OriginalEventType;
            AppInfo.CurrentRules.ACKMappingRules = new List<MsgRule>(_OriginalRules);

            _Canceled = true;
            this.Close();
        }

        private void ACKMappingForm_Load(object sender, EventArgs e)
        {
            _OriginalEventType = AppInfo.CurrentRules.ACKMappingEvent;
            _OriginalRules = new List<MsgRule>(AppInfo.CurrentRules.ACKMappingRules);

            // Handlers are registered before LoadACKMapping runs, so the controls can call back
            // into this form during loading.
            messageStructure.MessageStructureInit(null, new LoadRulesForEventTypeHandler(LoadRulesForEventType), new ClearRulesHandler(ClearRules),true);
            messageStructure.DirectionText = " -> Inbound";
            DBStructure.DBStructureInit(null, new AddRuleHandler(AddRule), new SelectRulesInTheListHandler(SelectRulesInTheList), new DeleteAllRulesByTableHandler(DeleteAllRulesByTable), new DeleteRuleHandler(DeleteRule),true);
            messageRulesList.Init(null, false, new SelectRulesInTheListHandler(SelectRulesInTheList), new DeleteRuleHandler(DeleteRule), new UpdateRuleHandler(UpdateRule));
            messageStructure.LoadACKMapping();
            messageRulesList.HideUpperControls();
            messageRulesList.ResizeAll(messageRulesList.Width);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
