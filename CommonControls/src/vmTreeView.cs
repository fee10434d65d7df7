namespace CommonControls
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;
  using IHL7;

  using HL7MAPPING;

  /// <summary>
  /// Base of the message and event type trees: the definitions, the load counters, the node lists
  /// and the selection that the mediator passes between the views.
  /// </summary>
  public class vmTreeView
  {
    //===================================================================
    #region // Fields.. //

    protected vmMediator _Mediator;
    protected TreeView _MyTreeView;
    private MessageViewType _MessageViewType;

    protected string _PathToFlavor = "";
    protected string _MsgVersion = "";
    protected string _SegmentSeparator = "\r";

    protected int _CurFldNum;
    protected int _TotalFldNumEvent;
    protected int _CurSegNum;
    protected List<TreeNode> _fieldNodes = new List<TreeNode>();
    protected List<TreeNode> _segNodes = new List<TreeNode>();

    protected string _SelectedEvStructurePath = "";
    protected string _SelectedSegmentsInAlias = "";
    protected int _SelectedSegmentNumber;
    protected int _SelectedComponentNumber;

    protected SegmentsListParser segParser = new SegmentsListParser();

    #endregion // Fields...
    //===================================================================
    #region // Public Properties.. //

    public MessageViewType MessageViewType
    {
      get { return _MessageViewType; }
    }
    public string SelectedEventStructurePath
    {
      get { return _SelectedEvStructurePath; }
    }
    public string SelectedSegmentsInAlias
    {
      get { return _SelectedSegmentsInAlias; }
    }
    public int SelectedSegmentNumber
    {
      get { return _SelectedSegmentNumber; }
    }
    public int SelectedComponentNumber
    {
      get { return _SelectedComponentNumber; }
    }

    #endregion // Public Properties..
    //===================================================================
    #region // Construction.. //

    public vmTreeView(vmMediator mediator, MessageViewType viewType, TreeView MyTreeView)
    {
      _Mediator = mediator;
      _MessageViewType = viewType;
      _MyTreeView = MyTreeView;
    }// constructor...

    #endregion // Construction...
    //===================================================================
    #region // Definitions.. //

    public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator)
    {
      _PathToFlavor = PathToFlavor;
      SetCurrentMsgVersion(MsgVersion, SegmentSeparator);
    }

    /// <summary>
    /// The segment list (segDefs + version) tells segments from groups while a tree is built.
    /// </summary>
    public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator)
    {
      _MsgVersion = MsgVersion;
      _SegmentSeparator = SegmentSeparator;
      segParser = new SegmentsListParser(Path.Combine(_PathToFlavor, "segDefs" + MsgVersion));
    }

    #endregion // Definitions...
    //===================================================================
    #region // Loading.. //

    protected void OnLoadMessageStart()
    {
      _MyTreeView.BeginUpdate();
      _MyTreeView.Nodes.Clear();
      _fieldNodes.Clear();
      _segNodes.Clear();
    }

    protected void OnLoadMessageEnd()
    {
      _MyTreeView.EndUpdate();
    }

    public virtual string LoadMessage(string MessageText)
    {
      return "";
    }

    /// <summary>
    /// Reads the text into the message and gives it back; "Reload" when line feeds still split
    /// its segments, so the text has to be shown again in its fixed form.
    /// </summary>
    protected string ParseMessageIterationPass(ref IMessage msg, string MessageText)
    {
      if (MessageText.Contains("\n"))
        return "Reload";
      msg.Read(MessageText);
      return MessageText;
    }

    /// <summary>
    /// Puts "1. Field Separator" before the fields of the first segment (MSH) and numbers its
    /// other fields from 2.
    /// </summary>
    public void MSH_Fields_Patch(TreeNode parTreeViewNode)
    {
      if (parTreeViewNode.Nodes.Count == 0)
        return;
      TreeNode MSH_Node = parTreeViewNode.Nodes[0];
      for (int i = 0; i < MSH_Node.Nodes.Count; i++)
      {
        string str = MSH_Node.Nodes[i].Text;
        if (str.Replace(" ", "").Contains("FieldSeparator"))
          return;
        MSH_Node.Nodes[i].Text = (i + 2).ToString() + str.Substring(str.IndexOf("."));
      }
      MSH_Node.Nodes.Insert(0, "1. Field Separator");
      MSH_Node.Nodes[0].Tag = "FieldSeparator";
    }

    /// <summary>
    /// Field values are XML text in the message XML.
    /// </summary>
    protected string ConvertFromXMLFormat(string Value)
    {
      return MessageExecutor.ConvertFromXMLFormat(Value);
    }

    /// <summary>
    /// One segment a line, whatever line breaks the text came with.
    /// </summary>
    protected string FixMessageTextToGUI(string MessageText)
    {
      return MessageText.Replace("\r\n", "\n").Replace("\n", "\r").Replace(_SegmentSeparator, "\r\n");
    }

    #endregion // Loading...
    //===================================================================
    #region // Selection.. //

    /// <summary>
    /// Selects the node whose structure path, or for a root the text, is PathToNode; nothing
    /// matching leaves no node selected.
    /// </summary>
    public virtual void SelectByPath(string PathToNode)
    {
      _MyTreeView.SelectedNode = FindByPath(_MyTreeView.Nodes, PathToNode);
    }

    private TreeNode FindByPath(TreeNodeCollection nodes, string PathToNode)
    {
      foreach (TreeNode node in nodes)
      {
        MessageNodeInfo info = node.Tag as MessageNodeInfo;
        if (PathToNode != "" && ((info != null && info.IndexPathInEventStructure == PathToNode) ||
          (node.Parent == null && node.Text == PathToNode)))
          return node;
        TreeNode found = FindByPath(node.Nodes, PathToNode);
        if (found != null)
          return found;
      }
      return null;
    }

    /// <summary>
    /// Selects the field node that the rule maps.
    /// </summary>
    public void SelectRulesInTheList(MsgRule rule)
    {
      foreach (TreeNode node in _fieldNodes)
      {
        MessageNodeInfo info = node.Tag as MessageNodeInfo;
        if (info != null && info.RuleInfo.Alias == rule.Alias && info.RuleInfo.Segment == rule.Segment &&
          info.RuleInfo.SequenceNum == rule.SequenceNum)
        {
          _MyTreeView.SelectedNode = node;
          return;
        }
      }
    }

    public void Reset(bool ClearDefinitions)
    {
      _MyTreeView.Nodes.Clear();
      _fieldNodes.Clear();
      _segNodes.Clear();
      _SelectedEvStructurePath = "";
      _SelectedSegmentsInAlias = "";
      if (ClearDefinitions)
        _MsgVersion = "";
    }

    public void ResetSelection()
    {
      _Mediator.ResetSelection();
    }

    #endregion // Selection...
  }// class definition...
}// namespace...
