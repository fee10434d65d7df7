/*
 * Builds the tree of HL7 event-type structures: for each event type a fresh flavor message writes
 * its structure as XML, and that XML is walked recursively into tree nodes under one root per
 * type. Typed XML elements become numbered field nodes carrying MessageNodeInfo; untyped ones
 * become segment or group containers, with group names forming the alias path passed down. Field,
 * segment and running counters kept in the base class are reset once per load and advanced during
 * the walk. Selecting a node hands its structure path to the mediator.
 */
namespace CommonControls
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Xml;

	using HL7MAPPING;
	using HL7MSG;
	using HL7Library;
	using IHL7;

  public class vmEventTypeStructure : vmTreeView
  {
  //===================================================================
    #region // Fields.. //

    private string _CurrentEventType = "";
    private bool _IsIndependent;

    #endregion // Fields...

  //===================================================================
    #region // Public Properties.. //

    public string CurrentEventType
    {
      get
      {
        return _CurrentEventType;
      }
      // Assigning "" here makes the next mapper-mode LoadEventStructure rebuild even for the same
      // type.
      set
      {
        _CurrentEventType = value;
      }
    }
    public bool IsIndependent
    {
      get
      {
        return _IsIndependent;
      }

      set
      {
        _IsIndependent = value;
      }
    }// property

    #endregion // Public Properties..

  //===================================================================
    #region // Construction.. //

    public vmEventTypeStructure(vmMediator mediator, 
                                MessageViewType viewType,
                                TreeView MyTreeView)
                                    : base(mediator, viewType, MyTreeView)
    {
      // nothing to do here...
    }// constructor...    


    #endregion // Construction...
  //===================================================================
    #region // EventStructure Implementation.. //
    //-------------------------------------------------------------------
    // Used in mapper and message validator..
    //-------------------------------------------------------------------
    public bool LoadEventStructure(List<String> EvTypes)
    {
      // In mapper mode an empty list, or a first type equal to the one already shown, returns true
      // with the tree untouched.
      if (MessageViewType == MessageViewType.Mapper)
      {
        if (EvTypes.Count == 0 || _CurrentEventType == EvTypes[0])
        { return true; }
      }
      
      bool OK = true;
      // With no list or no message version nothing loads and true is returned; only the first type
      // is remembered as current even when several are loaded.
      if ((EvTypes != null) && (EvTypes.Count > 0) && (_MsgVersion != ""))
      {
        _CurrentEventType = EvTypes[0];

        // Paired with OnLoadMessageEnd in finally, so the end call runs even when loading throws.
        this.OnLoadMessageStart();

        // These counters are reset once per call and not per event type, so for two types with 5
        // and 3 fields the second type's fields get running numbers 6 to 8.
        _CurFldNum = 1;
        _TotalFldNumEvent = 1;
        _CurSegNum = 0;
        
        try
        {
          IFlavor flavor = FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);
          IMessage msg = null;
          string StrMsg = String.Empty;
          XmlDocument xmlDoc;

          foreach (String EvType in EvTypes)
          {
            msg = flavor.CreateMessage();
            StrMsg = msg.WriteMessageStructureToXML(EvType);
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(StrMsg);

            TreeNode ParNode = new TreeNode(EvType);
            // Mapper roots get a "Message" node naming the event type; other views get an empty
            // string tag, which selectInEventTree replaces with the node text.
            if(MessageViewType == MessageViewType.Mapper)
              ParNode.Tag = new MessageNodeInfo(0, 0, 0, "", "Message", EvType, "", "", "", "", "", 0, -1, -1, -1, EvType, "");
            else
              ParNode.Tag = "";
            // Starting with an empty XPath lets the top-level group names begin the alias path.
            LoadNodeToEventTreeView(ParNode, xmlDoc.DocumentElement, "", EvType);
            MSH_Fields_Patch(ParNode);
            this._MyTreeView.Nodes.Add(ParNode);
          }

          _MyTreeView.CollapseAll();
    
        }
        catch (Exception)
        {
          // Any failure, including a malformed structure XML, is reported as false; nodes added
          // before the failure stay in the view, and the type is forgotten so that the mapper
          // loads it again when it is asked for next.
          _CurrentEventType = "";
          OK = false;
        }
        finally
        {
          this.OnLoadMessageEnd();
        }
      }
      
      return OK;
    }// LoadEventStructure()...
    //-------------------------------------------------------------------
    private void LoadNodeToEventTreeView(TreeNode parTreeViewNode,
                                         XmlNode parXMLNod,
                                         string XPath,
                                         string EventType)
    {
      TreeNode newTreeViewNode;
      MessageNodeInfo FldNode;
      string Type;

      // A "type" attribute marks a field leaf; elements without it are segments or groups and are
      // walked recursively.
      foreach (XmlNode childNode in parXMLNod.ChildNodes)
      {
        newTreeViewNode = new TreeNode();
        
        if (childNode.Attributes["type"] != null)
        {
          Type = childNode.Attributes["type"].Value.ToString();          
          // A field's text has the form "number. name (type)", e.g. the third field F of type T
          // reads "3. F (T)".
          newTreeViewNode.Text = _CurFldNum.ToString() + ". " + childNode.Name + " (" + Type + ")";

          // The path joins the parent's and the child's IndexPath attributes, so both must exist
          // or the thrown NullReferenceException ends the load through LoadEventStructure's catch;
          // the alias is the current XPath and the segment is the parent element's name.
          FldNode = new MessageNodeInfo(_TotalFldNumEvent,
            _CurFldNum,
            _CurSegNum,
            parXMLNod.Attributes["IndexPath"].Value + childNode.Attributes["IndexPath"].Value,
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
            EventType,
            childNode.InnerText);
          newTreeViewNode.Tag = FldNode;
          _fieldNodes.Add(newTreeViewNode);

          // The running number is never reset during a load, while the field number restarts under
          // each container.
          _TotalFldNumEvent++;
          _CurFldNum++;
        }
        else
        {
          newTreeViewNode.Text = childNode.Name;
          // The empty constructor leaves FieldType null, which marks the node as a container.
          FldNode = new MessageNodeInfo();
          FldNode.IndexPathInEventStructure = childNode.Attributes["IndexPath"].Value;
          newTreeViewNode.Tag = FldNode;

          _CurFldNum = 1;
        }
        parTreeViewNode.Nodes.Add(newTreeViewNode);

        if (childNode.Attributes["type"] == null)
        {
          string tmpXPath = XPath;

          // Segment names bump the segment counter and are recorded in _segNodes; other containers
          // are groups whose names extend the alias, so fields under group G2 inside G1 get
          // "G1/G2".
          if (!segParser.IsSegmentInList(childNode.Name))
          {
            tmpXPath += (tmpXPath != "" ? "/" : "") + childNode.Name;
          }
          else
          {
            _CurSegNum++;
            _segNodes.Add(newTreeViewNode);
          }

          LoadNodeToEventTreeView(newTreeViewNode, childNode, tmpXPath, EventType);
        }
      }
    }// LoadNodeToEventTreeView()...

    #endregion // EventStructure Implementation...

  //===================================================================
    #region // UI Related Methods.. //
    //-------------------------------------------------------------------
    public void selectInEventTree()
    {
      if (_MyTreeView.SelectedNode != null)
      {
        // Field and container nodes, and mapper roots, carry a MessageNodeInfo whose structure
        // path is used directly.
        if (_MyTreeView.SelectedNode.Tag is MessageNodeInfo)
        {
          MessageNodeInfo FldInfo = _MyTreeView.SelectedNode.Tag as MessageNodeInfo;
          _SelectedEvStructurePath = FldInfo.IndexPathInEventStructure;
        }
        else
        {
          // String tags occur on roots in non-mapper views; an empty tag falls back to the node
          // text, i.e. the event type name.
          _SelectedEvStructurePath = _MyTreeView.SelectedNode.Tag.ToString();
          if (_SelectedEvStructurePath == "")
            _SelectedEvStructurePath = _MyTreeView.SelectedNode.Text;
        }
        // The path is stored before the mediator is called, and the call passes no arguments.
        _Mediator.ReceiveSelectionRequestFromEventTypeStructureView();
      }
    }// selectInEventTree()...
    //-------------------------------------------------------------------    
    #endregion // UI Related Methods..

  }// class definition...

}// namespace...
