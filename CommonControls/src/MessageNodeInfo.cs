/*
 * Describes one node of a message or structure tree: the field's running number in the whole
 * message, its number within its segment, the segment number, a path into the event structure, its
 * type and value, and a MsgRule built from its naming parts. Field nodes use the full constructor;
 * container nodes use the empty one and get SegmentIndex, IndexPathInEventStructure or
 * SegmentsInAlias set afterwards. The tool-tip builders turn the rule into inbound or outbound
 * text, and the static formatter rewrites "Tag_" numbers as hexadecimal pairs.
 */
namespace CommonControls
{
using System;
using System.Text;
using HL7MAPPING;

  public class MessageNodeInfo
  {
  //==========================================================
    #region // Properties.. //

    private int _totalFldIdx;
    private int _SegIdx;
    private int _FldIdx;
    private string _fldType;
    private string _fldValue;
    private MsgRule _ruleInfo;
    private string _IndexPathInEventStructure; // for selecting in EventTypeStructure...
    /// <summary>
    /// A comma-terminated list of the segment numbers beneath a container, such as "2,3,"; it
    /// starts null and is grown by appending, and a null start concatenates as an empty string.
    /// </summary>
    private string _SegmentsInAlias;

    public int TotalFielldIndex
    {
        get { return _totalFldIdx; }
    }
    public int FielldIndex
    {
        get { return _FldIdx; }
    }
    public int SegmentIndex
    {
        get { return _SegIdx; }
        set { _SegIdx = value; }
    }    
    public string FieldType
    {
        get { return _fldType; }
    }
    public string FieldValue
    {
      get { return _fldValue; } // it's set only by construction
    }
    public string IndexPathInEventStructure
    {
      get { return _IndexPathInEventStructure; }
      set { _IndexPathInEventStructure = value; }
    }
    public string SegmentsInAlias
    {
      get { return _SegmentsInAlias; }
      set { _SegmentsInAlias = value; }
    }
    public MsgRule RuleInfo
    {
        get { return _ruleInfo; } // no setter!!
    }

    #endregion // Properties...
  //==========================================================
    #region // Construction.. //
    
    public MessageNodeInfo()
    {
    }// constructor...
    //----------------------------------------------------------    
    public MessageNodeInfo(int TotalFldIdx, int FldIdx, int SegIdx, 
      string IndexPathInEventStructure, string FldType, string FldName, string Alias, 
      string Segment, string TblName, string TblField, string Comment,
      int SeqNum, int Component, int Repetition, int SubComp,
      string EvType, string FldValue)
    {
      // Only the position, path, type and value are kept directly; names, table mapping, comment,
      // sequence and component numbers go into the new MsgRule.
      _totalFldIdx = TotalFldIdx;
      _FldIdx = FldIdx;
      _SegIdx = SegIdx;
      _IndexPathInEventStructure = IndexPathInEventStructure;
      _fldType = FldType;
      _fldValue = FldValue;

      _ruleInfo = new MsgRule(Alias, Segment, FldName, SeqNum, Component, Repetition, SubComp, 
        TblName, TblField, EvType, Comment);
    }// constructor...
    //----------------------------------------------------------    
    public MessageNodeInfo(MessageNodeInfo FromNode)
    {
      // Builds a new MsgRule from the source's rule, so the copy and the source do not share a
      // rule object; FromNode and its RuleInfo must be non-null.
      _totalFldIdx = FromNode.TotalFielldIndex;
      _FldIdx = FromNode.FielldIndex;
      _SegIdx = FromNode.SegmentIndex;
      _IndexPathInEventStructure = FromNode.IndexPathInEventStructure;
      _fldType = FromNode.FieldType;

      _ruleInfo = new MsgRule(FromNode.RuleInfo.Alias, FromNode.RuleInfo.Segment, FromNode.RuleInfo.MessageField, 
        FromNode.RuleInfo.SequenceNum, FromNode.RuleInfo.Component, FromNode.RuleInfo.Repetition, FromNode.RuleInfo.SubComponent, 
        FromNode.RuleInfo.TableName, FromNode.RuleInfo.TableField, FromNode.RuleInfo.EventType, FromNode.RuleInfo.Comment);
    }// constructor...

    #endregion // Construction...
    #region // Helpers.. //
    //-------------------------------------------------------------------
    private string BuildInputToolTip()
    {
      // Alias and field names pass through GetMessageFieldNameFormatted and an empty alias or
      // segment is skipped, e.g. segment "PID", field "Name", table "T", column "C" gives "Inbound
      // rule: PID/Name -> T|C".
      StringBuilder buf = new StringBuilder();
      buf.Append("Inbound rule: ");

      if (RuleInfo.Alias != "")
      {
        buf.Append(GetMessageFieldNameFormatted(RuleInfo.Alias));
        buf.Append("/");
      }
      if (RuleInfo.Segment != "")
      {
        buf.Append(RuleInfo.Segment);
        buf.Append("/");
      }
      buf.Append(GetMessageFieldNameFormatted(RuleInfo.MessageField));

      buf.Append(" -> ");
      buf.Append(RuleInfo.TableName);
      buf.Append("|");
      buf.Append(RuleInfo.TableField);

      return buf.ToString();
    }// BuildInputToolTip()...
    //-------------------------------------------------------------------
    private string BuildOutputToolTip()
    {
      // Names are used as stored and the segment is always written, even when empty, e.g. "Output
      // rule: T|C -> PID/Name".
      StringBuilder buf = new StringBuilder();
      buf.Append("Output rule: ");
      buf.Append(RuleInfo.TableName);
      buf.Append("|");
      buf.Append(RuleInfo.TableField);
      buf.Append(" -> ");

      if (RuleInfo.Alias != "")
      {
        buf.Append(RuleInfo.Alias);
        buf.Append("/");
      }
      buf.Append(RuleInfo.Segment);
      buf.Append("/");
      buf.Append(RuleInfo.MessageField);
      
      return buf.ToString();
    }// BuildOutputToolTip()...
    //-------------------------------------------------------------------
    public string BuildToolTipText(
      bool IsACKMapping, RulesDirection CurrentDirection)
    {
      // An ACK mapping uses the inbound layout whatever the current direction.
      if (IsACKMapping || CurrentDirection == RulesDirection.Inbound)
        return BuildInputToolTip();
      else
        return BuildOutputToolTip();
    }// BuildToolTipText()...

    #endregion // Helpers...
  //==========================================================
    #region // Helpers - Statics.. //
    //-------------------------------------------------------------------
    public static string GetMessageFieldNameFormatted(string MessField)
    {
      // Names without "Tag_" come back unchanged; otherwise each "/"-separated part holding "Tag_"
      // must be a decimal int after removing that prefix, or Convert.ToInt32 throws.
      if (!MessField.Contains("Tag_"))
        return MessField;

      string FullDisplay = "";
      string[] FieldsNames = MessField.Split('/');
      for (int i = 0; i < FieldsNames.Length; i++)
      {
        if (i > 0)
          FullDisplay += "/";
        if (FieldsNames[i].Contains("Tag_"))
        {
          int TagNum = Convert.ToInt32(FieldsNames[i].Replace("Tag_", ""));
          // Eight hex digits split into two groups of four, e.g. "Tag_1048592" is 0x00100010 and
          // gives "(0010,0010)", and "Tag_1048592/Tag_16" gives "(0010,0010)/(0000,0010)".
          string TagHex = TagNum.ToString("X8");
          FullDisplay += "(" + TagHex.Substring(0, 4) + "," + TagHex.Substring(4, 4) + ")";
        }
        else
        {
          FullDisplay += FieldsNames[i];
        }
      }
      return FullDisplay;
    }// GetMessageFieldNameFormatted()...

    #endregion // Helpers - statics...

  }// class definition...

}// namespace...
