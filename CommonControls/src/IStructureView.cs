/*
 * Declares the vocabulary shared by the mapping views: which structure a view shows, where a
 * selection came from, what kind of item is selected, the delegate signatures used to pass rule
 * edits and event-type changes between components, and the IStructureView contract for loading
 * structures and rules. Several enums give more than one name to the same value, so the aliases
 * compare equal and cannot appear as separate cases in one switch.
 */
namespace CommonControls
{
  using System.Collections.Generic;
  using HL7MAPPING;

  public enum StructureSource
  {
    /// <summary>
    /// EventsStructure below is an alias with this same value 0, so it is indistinguishable from
    /// HL7 at run time.
    /// </summary>
    HL7 = 0,
    DICOM = 1,
    EventsStructure = HL7
  }// enum...

  //------------------------------------------------
  public enum StructureViewType
  {
    MessageAndStructureView = 0,
    StructureOnlyView = 1,
    /// <summary>
    /// Mapping and DICOM are aliases of the two real values, so a view type holds only 0 or 1.
    /// </summary>
    Mapping = MessageAndStructureView,
    DICOM = StructureOnlyView
  }// enum...

  //--------------------------------------------
  public enum SelectionSource
  {
    /// <summary>
    /// Numbering starts at 1, so default(SelectionSource), which is 0, matches no named member.
    /// </summary>
    Structure = 1,
    DB = 2,
    Rules = 3,
    DBRight = 4,
    /// <summary>
    /// Every name from here on is an alias of one of the four values above, e.g. Table equals DB
    /// (2).
    /// </summary>
    FromHL7TreeView = Structure,
    Message = Structure,
    FromDBTreeView = DB,
    Table = DB,
    FromCombobox = Rules,
    SourceList = Rules,
    FromStartTableField = DBRight
  }// enum...

  //------------------------------------------------
  public enum SelectionType
  {
    /// <summary>
    /// Values run from 0 for the widest selection to 4, matching the kinds reported by
    /// vmMessageStructure when a tree node is selected.
    /// </summary>
    EntireMessage = 0,
    Alias = 1,
    Segment = 2,
    Field = 3,
    FieldSeparator = 4
  }// enum...

  //-----------------------------------------------------------
  public delegate bool AddRuleHandler(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded, bool RebuildOutputMessage = false);
  public delegate bool UpdateRuleHandler(MsgRule OldRule, MsgRule NewRule, bool ReloadList);
  public delegate void DeleteRuleHandler(MsgRule rule, bool ReloadList, bool RebuildOutputMessage = false);
  public delegate void DeleteAllRulesByTableHandler(MsgRule rule);
  public delegate void ClearRulesHandler();

  //-----------------------------------------------------------
  public delegate void SelectRulesInTheListHandler(MsgRule rule, SelectionSource ByWhat);
  /// <summary>
  /// Both handlers return the opened message files of the event type, letting the caller refresh
  /// the files that use the rules.
  /// </summary>
  public delegate List<OpenedMessageFile> GetOpenedFilesByEventTypeHandler(string EvType);
  public delegate List<OpenedMessageFile> LoadRulesForEventTypeHandler(List<MsgRule> rules, bool FromSourceSwitch, bool RebuildOutputMessage = false);

  public delegate void ExecuteInboundTestHandler(string MessageText);
  public delegate void SetEditedSavedValuesHandler(bool AddAsterisk);
  public delegate void SwitchToOutboundResponseHandler(string SourceEvType);

  //-----------------------------------------------
  public delegate void BeforeSelectEventTypeHandler(string NewType);
  public delegate void OnOpenMessageFileHandler(string newPath);
  public delegate void SelectEventTypeHandler(string EventType);
  /// <summary>
  /// Returns the display text for the item at Idx and reports through the out flags whether that
  /// item is in use and enabled.
  /// </summary>
  public delegate string GetItemValues(int Idx, out bool IsInUse, out bool IsEnabled);

  public interface IStructureView
  {
    /// <summary>
    /// Returns a string and, through RulesFound, whether rules for this event type, direction and
    /// source were found.
    /// </summary>
    string LoadFirstRuleFromFile(HL7Rules rules, string CurrentEventType, RulesDirection CurrentDirection, 
      StructureSource CurrentSource, out bool RulesFound);
    void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false);
    void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false);
    MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false);
    void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false);
    void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules);
    void SetResponseInfo(string RespForEvent);
    string UpdateResponseInfo(string CurrResponse);
    void SelectRulesInTheList(MsgRule rule);
    void RedrawEventList();
    void SetCaptionLayout();
    void SynchronizeOutputStartData(string OldStart, string NewStart);
    void LoadData(long StartValue);
  }// interface...

}// namespace...
