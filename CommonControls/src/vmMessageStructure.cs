/*
 * Parses HL7 message text into a tree: the text is split into messages, each is parsed by a flavor
 * message and written as XML, and the XML is walked into nodes with one root per message. Field
 * leaves carry MessageNodeInfo; segment and group nodes carry container info, and each segment's
 * number is appended to every ancestor so that selecting a group or a whole message yields its
 * segment list. selectInMessageTree turns the selected node into segment, component, path and
 * selection kind for the mediator, while SelectByNumbers maps segment and component numbers back
 * to a node. Mapper mode handles only the first message and skips reloading unchanged text.
 */
namespace CommonControls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Xml;

	using HL7MAPPING;
	using HL7MSG;
	using HL7Library;
	using IHL7;

  public class vmMessageStructure : vmTreeView
  {
    //===================================================================
    #region // Fields.. //

    private string _CurrentMessageText = "";
    private string _CurrentEventType = "";

    /// <summary>
    /// Read when an ACK message loads, so it must be set before then or the NullReferenceException
    /// is reported as the status.
    /// </summary>
    private ArrayList _msgNames;
    /// <summary>
    /// Replaced on every LoadMessage with the distinct event types of the loaded messages, '^'
    /// removed, in load order; null before the first load.
    /// </summary>
    List<String> EvTypes;

    #endregion // Fields...
    //===================================================================
    #region // Public Properties.. //

    public ArrayList MsgNames
    {
      get
      {
        return _msgNames;
      }
      set
      {
        _msgNames = value;
      }
    }// property...
    public List<String> EventTypes
    {
      get
      {
        return EvTypes;
      }
    }// property...
    public string CurrentMessageText
    {
      get
      {
        return _CurrentMessageText;
      }
      // Setting the same text makes the next mapper-mode LoadMessage return "Same message";
      // setting "" forces a reparse.
      set
      {
        _CurrentMessageText = value;
      }
    }
    public string CurrentEventType
    {
      get
      {
        return _CurrentEventType;
      }
    }

    #endregion // Public Properties..
    //===================================================================
    #region // Construction.. //
    public vmMessageStructure(vmMediator mediator,
                              MessageViewType viewType,
                              TreeView MyTreeView)
      : base(mediator, viewType, MyTreeView)
    {
      // nothing to do here...
    }// constructor...

    #endregion // Construction...
    //===================================================================
    #region // UI Operations.. //
    //-------------------------------------------------------------------
    public override void SelectByPath(string PathToNode)
    {
      // The base call does the lookup; a found node is handled like a user selection without
      // syncing the event tree, and a miss clears the mediator's selection.
      base.SelectByPath(PathToNode);
      if (_MyTreeView.SelectedNode != null)
      {
        selectInMessageTree(false);
      }
      else
      {
        _Mediator.ResetSelection();
      }
    }// SelectByPath()...

    #endregion // UI Operations..
    //===================================================================
    #region // Implementation.. //
    public override string LoadMessage(string MessageText)
    {
      // Returns "Same message", "" after a reload or rewrite, "Message is valid", or an error
      // text.
      if (MessageViewType == MessageViewType.Mapper && _CurrentMessageText == MessageText)
      {
        return "Same message";
      }
      
      // Stored before parsing, so failing text still counts as current and an identical retry in
      // mapper mode returns "Same message".
      _CurrentMessageText = MessageText;

      string Status = "";
      OnLoadMessageStart();

      IMessage msg = null;
      string MsgType = string.Empty;
      // A new list each call, so a reference taken through EventTypes earlier keeps the previous
      // types.
      EvTypes = new List<string>();

      try
      {
        _CurFldNum = 1;
        _CurSegNum = 0;
        _TotalFldNumEvent = 1;
        XmlDocument xmlDoc = new XmlDocument();
        IFlavor flavor = FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);
        string AllOut = "";

        string StrMsgFixed = "";
        // StrMsgFixed becomes the expected concatenation of parser output: all split messages, or
        // only the first in mapper mode.
        string[] messages = XMessage.FixMessageTextFromGUIOrFile(MessageText, _SegmentSeparator);
        foreach (string message in messages)
        {
          StrMsgFixed += message;
          if (MessageViewType == MessageViewType.Mapper) //pass only first message in mapper!
            break;
        }

        string strMsg = string.Empty;
        string MessageXML = String.Empty;
        foreach (string message in messages)
        {
          //message contains now the input message...
          msg = flavor.CreateMessage();
          // A "Reload" result clears and resets the mediator's text to the fixed text, marks it
          // unedited and returns "", with OnLoadMessageEnd still run by finally.
          strMsg = ParseMessageIterationPass(ref msg, message);

          if (strMsg == "Reload")
          {
            _Mediator.SetMessageText("");
            _Mediator.SetMessageText(FixMessageTextToGUI(StrMsgFixed));
            _Mediator.SetEdited(false);
            return "";
          }

          AllOut += strMsg;
          // The tree is built only when the parser returns the message text unchanged.
          if (strMsg == message)
          {
            MessageXML = msg.WriteXML();

            try
            {
              xmlDoc.LoadXml(MessageXML);
            }
            catch (System.Exception ex)
            {
              // Catching here keeps the XML error text without ending the loop.
              Status = ex.Message;
            }

            // An ACK type missing from _msgNames is shown under one generic name, e.g. "ACK^A01"
            // becomes "ACK^XXX"; Contains matches any type that holds "ACK".
            MsgType = msg.GetMessageType();
            if (MsgType.Contains("ACK") && !this._msgNames.Contains(MsgType))
              MsgType = "ACK^XXX";

            // '^' is dropped from the display name, e.g. "ADT^A01" becomes "ADTA01".
            TreeNode ParNode = new TreeNode(MsgType.Replace("^", ""));
            if(MessageViewType == MessageViewType.Mapper)
              ParNode.Tag = new MessageNodeInfo(0, 0, 0, "", "Message", ParNode.Text, "", "", "", "", "", 0, -1, -1, -1, ParNode.Text, "");
            else
              ParNode.Tag = "";

            if (xmlDoc != null)
            {
              // Field rules receive the type still with '^', while the root, _CurrentEventType and
              // EvTypes use the stripped form.
              LoadNodeToTreeView(ParNode, xmlDoc.DocumentElement, "", MsgType);

              MSH_Fields_Patch(ParNode);
              this._MyTreeView.Nodes.Add(ParNode);
              MsgType = MsgType.Replace("^", "");
              _CurrentEventType = MsgType;
              if (!EvTypes.Contains(MsgType))
                EvTypes.Add(MsgType);
            }
          }

          if (MessageViewType == MessageViewType.Mapper) //pass only first message in mapper!
            break;
        }
        
        // If any parser output differed from its input, the mediator's text is cleared and ""
        // returned; nodes already added remain and are not collapsed.
        if (AllOut != StrMsgFixed)
        {
          _Mediator.SetMessageText("");
          return "";
        }
        
        _MyTreeView.CollapseAll();
        Status = "Message is valid";
      }
      catch (System.Exception ex)
      {
        // Blank input yields an empty status instead of an error; one specific exception message
        // maps to "Message is invalid", and an empty message to a generic text.
        if (MessageText.Trim() == string.Empty)
        {
          Status = string.Empty;
        }
        else if (ex.Message == "HL7ImExa (E): ")
        {
          Status = "Message is invalid";
        }
        else
          Status = (ex.Message != "") ? ex.Message : "Message structure is not valid";
      }
      finally
      {
        OnLoadMessageEnd();
      }

      return Status;
    }// LoadMessage()...
    //-------------------------------------------------------------------
    private void LoadNodeToTreeView(TreeNode parTreeViewNode,
                                    XmlNode parXMLNod,
                                    string XPath,
                                    string EvType)
    {
      TreeNode newTreeViewNode;
      string Type = "";
      MessageNodeInfo FldNode, MSegNode;
      string tmpXPath;

      foreach (XmlNode childNode in parXMLNod.ChildNodes)
      {
        newTreeViewNode = new TreeNode();
        newTreeViewNode.Tag = "";

        // An element without child elements counts as a field even without a type attribute;
        // escaped text shows "&lt;" in InnerXml, so a value containing '<' is still a leaf.
        if (!childNode.InnerXml.Contains("<"))
        {
          Type = "";
          if (childNode.Attributes["type"] != null)
          {
            Type = childNode.Attributes["type"].Value.ToString();
          }

          // A missing type leaves "()" in the text, e.g. "2. F ()".
          newTreeViewNode.Text = _CurFldNum.ToString() + ". " + childNode.Name + " (" + Type + ")";
          if ((childNode.InnerText != ""))
          {
            newTreeViewNode.ToolTipText = ConvertFromXMLFormat(childNode.InnerText);
          }
          else
            newTreeViewNode.ToolTipText = "No value";

          // Unlike the event-type view, the path comes from the child's own IndexPath attribute
          // only.
          FldNode = new MessageNodeInfo(_TotalFldNumEvent,                             
                                        _CurFldNum,
                                        _CurSegNum,
                                        childNode.Attributes["IndexPath"].Value,
                                        Type, 
                                        childNode.Name, 
                                        XPath, 
                                        childNode.ParentNode.Name, 
                                        "", 
                                        "", 
                                        "",
                                        _CurFldNum,
                                        -1,
                                        -1,
                                        -1,
                                        EvType,
                                        childNode.InnerText);
          newTreeViewNode.Tag = FldNode;
          _fieldNodes.Add(newTreeViewNode);
          
          _CurFldNum++;
          _TotalFldNumEvent++;
        }
        else
        {
          newTreeViewNode.Text = childNode.Name;
          MSegNode = new MessageNodeInfo();
          // Set to the number this node receives if it is a segment, since the counter is bumped
          // before the recursion, e.g. after two segments the next one gets 3; for a group it is
          // the next segment's number.
          MSegNode.SegmentIndex = _CurSegNum + 1;
          MSegNode.IndexPathInEventStructure = childNode.Attributes["IndexPath"].Value;
          newTreeViewNode.Tag = MSegNode;
          
          _CurFldNum = 1;
        }

        //now attach everything to the node...
        parTreeViewNode.Nodes.Add(newTreeViewNode);

        if (childNode.InnerXml.Contains("<"))
        {
          tmpXPath = XPath;

          if (!segParser.IsSegmentInList(childNode.Name))
          {
            tmpXPath += (tmpXPath != "" ? "/" : "") + childNode.Name;
          }
          else
          {
            _CurSegNum++;
            // Starts at the parent, so a segment's own SegmentsInAlias stays null while every
            // ancestor up to the root gathers its number.
            LoadSegmentToAllHisAliases(parTreeViewNode);
            _segNodes.Add(newTreeViewNode);
          }

          LoadNodeToTreeView(newTreeViewNode, childNode, tmpXPath, EvType);
        }
      }
    }// LoadNodeToTreeView()...
    //-------------------------------------------------------------------
    private void LoadSegmentToAllHisAliases(TreeNode parTreeViewNode)
    {
      // MessageNodeInfo tags grow SegmentsInAlias; string tags grow in place, e.g. a non-mapper
      // root over MSH, PID and PV1 ends as "1,2,3,".
      MessageNodeInfo AliasInfo = parTreeViewNode.Tag as MessageNodeInfo;
      if (AliasInfo != null)
      {
        AliasInfo.SegmentsInAlias = AliasInfo.SegmentsInAlias + _CurSegNum + ",";
      }
      else
      {
        parTreeViewNode.Tag = parTreeViewNode.Tag.ToString() + _CurSegNum + ",";
      }

      if (parTreeViewNode.Parent != null)
      {
        // Walks up to the root, so with MSH at the top and PID and PV1 in group G, G holds "2,3,"
        // and the root "1,2,3,".
        LoadSegmentToAllHisAliases(parTreeViewNode.Parent);
      }
    }// LoadSegmentToAllHisAliases()...

    #endregion // Implementation...
    //===================================================================
    #region // UI - related methods.. //
    //-------------------------------------------
    public void selectInMessageTree(bool UpdateInEventTree)
    {
      if (_MyTreeView.SelectedNode != null)
      {
        if (_MyTreeView.SelectedNode.Tag is MessageNodeInfo)
        {
          MessageNodeInfo FldInfo = _MyTreeView.SelectedNode.Tag as MessageNodeInfo;
          // Only the full constructor sets FieldType, so it separates fields from containers;
          // mapper roots have "Message" and take this branch too, with segment and field index 0.
          if (FldInfo.FieldType != null)
          {
            _SelectedSegmentNumber = FldInfo.SegmentIndex;
            _SelectedComponentNumber = FldInfo.FielldIndex;
            _SelectedEvStructurePath = FldInfo.IndexPathInEventStructure;
            _Mediator.ReceiveSelectionRequestFromMessageStructureView(SelectionType.Field, UpdateInEventTree);
          }
          else
          {
            //entire alias, segment or message item selected
            _SelectedEvStructurePath = FldInfo.IndexPathInEventStructure;
            
            // A comma means segments were appended beneath the node, so it is an alias; segment
            // nodes never get a list and fall to the segment branch.
            if (FldInfo.SegmentsInAlias != null && FldInfo.SegmentsInAlias.Contains(","))
            {
              //entire alias selected...
              _SelectedSegmentsInAlias = FldInfo.SegmentsInAlias;
            _Mediator.ReceiveSelectionRequestFromMessageStructureView(SelectionType.Alias, UpdateInEventTree);
            }
            else
            {
              //segment or message selected...
            _SelectedSegmentsInAlias = FldInfo.SegmentIndex.ToString();
            _Mediator.ReceiveSelectionRequestFromMessageStructureView(SelectionType.Segment, UpdateInEventTree);
            }
          }
        }
        else
        {
          // String tags are "FieldSeparator" or a non-mapper root's segment list; any other string
          // sets the path without notifying the mediator.
          _SelectedEvStructurePath = _MyTreeView.SelectedNode.Tag.ToString();

          if (_SelectedEvStructurePath == "FieldSeparator")
          {
            _Mediator.ReceiveSelectionRequestFromMessageStructureView(SelectionType.FieldSeparator, UpdateInEventTree);
          }
          else
          if (_SelectedEvStructurePath.Contains(","))
          {
            // The list becomes the selected segments and the root's text becomes the path.
            _SelectedSegmentsInAlias = _SelectedEvStructurePath;
            _SelectedEvStructurePath = _MyTreeView.SelectedNode.Text;
            _Mediator.ReceiveSelectionRequestFromMessageStructureView(SelectionType.EntireMessage, UpdateInEventTree);
          }
        }//else...
      }//if (_MyTreeView.SelectedNode != null)...
    }// selectInMessageTree()...
    //-------------------------------------------
    public void SelectByNumbers(int SegmentNum, int ComponentNum)
    {
      // SegmentNum indexes _segNodes in the order segments were added; an out-of-range value
      // leaves the selection as it was.
      if (SegmentNum >= 0 && SegmentNum < _segNodes.Count)
      {
        if (ComponentNum == 0)
        {
          // Selecting a whole segment leaves _SelectedEvStructurePath unchanged.
          _MyTreeView.SelectedNode = this._segNodes[SegmentNum];
        }
        else
        {
          // A component past the segment's fields leaves no node selected.
          _MyTreeView.SelectedNode = null;
          for (int j = 0; j < this._segNodes[SegmentNum].Nodes.Count; j++)
          {
            if (j == (ComponentNum - 1))
            {
              // MSH components are shifted one node to the right, e.g. component 1 selects MSH's
              // second child, and MSH's last child is never reachable this way.
              if (this._segNodes[SegmentNum].Text == "MSH")
              {
                if (j + 1 < this._segNodes[SegmentNum].Nodes.Count)
                {
                  _MyTreeView.SelectedNode = this._segNodes[SegmentNum].Nodes[j + 1];
                  break;
                }
              }
              else
              {
                _MyTreeView.SelectedNode = this._segNodes[SegmentNum].Nodes[j];
                break;
              }
            }//if...
          }//for(j)...

          if (_MyTreeView.SelectedNode != null)
          {
            // The node selected above is a field, which has a MessageNodeInfo tag.
            _SelectedEvStructurePath = (_MyTreeView.SelectedNode.Tag as MessageNodeInfo).IndexPathInEventStructure;
          }
          else
            _SelectedEvStructurePath = "";
        }//else...
      }//if (SegmentNum >= 0 && SegmentNum < _segNodes.Count)
    }// SelectByNumbers()...

    #endregion // UI - related methods...
  }// class definition...
}// namespace...
