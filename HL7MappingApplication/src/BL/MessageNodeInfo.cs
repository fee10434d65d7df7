/*
 * Holds the extra data attached to one node of the message mapping tree: its two indices, field
 * type, input value and a MsgRule built from the remaining constructor arguments. BuildToolTipText
 * picks the inbound or outbound form of the rule's hover text, based on the ACK flag and the
 * application's current direction.
 */
using System.Text;
using System.Windows.Forms;

using HL7MAPPING;       // for MsgRule class

namespace HL7MappingApplication.BL
{
    // extended properties for nodes
    public class MessageNodeInfo
    {
        // this is the hierarchical path for the current node
        private int _totalFldIdx;

        // this is the level for the given node
        private int _FldIdx;

        private string _fldType;
        private string _fldValue;       // store value for input fields

        // mapping rule for the node
        private MsgRule _ruleInfo;

        // get functions
        public int TotalFielldIndex { get { return _totalFldIdx; } }
        public int FielldIndex { get { return _FldIdx; } }
        public string FieldType { get { return _fldType; } }
        public string FieldValue { get { return _fldValue; } }
        public MsgRule RuleInfo { get { return _ruleInfo; } }

        public MessageNodeInfo(int TotalFldIdx, int FldIdx, string FldType, 
            string FldName, string Alias, string Segment, string TblName, string TblField, 
            int SeqNum, int Component, int Repetition, int SubComp, string EvType, string FldValue )
        {
            _totalFldIdx = TotalFldIdx;
            _FldIdx = FldIdx;
            _fldType = FldType;
            _fldValue = FldValue;

            // The parameter order differs from MsgRule's: the field name goes after Segment, and
            // the table name and field go after SubComp.
            _ruleInfo = new MsgRule( Alias, Segment, FldName, SeqNum, Component, Repetition, SubComp, TblName, TblField, EvType );
        }

        /// <summary>
        /// Copies the indices and type, and builds a new MsgRule from the source rule's properties,
        /// so the two nodes never share one rule instance.
        /// </summary>
        public MessageNodeInfo(MessageNodeInfo FromNode)
        {
            _totalFldIdx = FromNode.TotalFielldIndex;
            _FldIdx = FromNode.FielldIndex;
            _fldType = FromNode.FieldType;

            _ruleInfo = new MsgRule( FromNode.RuleInfo.Alias, FromNode.RuleInfo.Segment, FromNode.RuleInfo.MessageField, 
                FromNode.RuleInfo.SequenceNum, FromNode.RuleInfo.Component, FromNode.RuleInfo.Repetition, FromNode.RuleInfo.SubComponent,
                FromNode.RuleInfo.TableName, FromNode.RuleInfo.TableField, FromNode.RuleInfo.EventType );
        }

        #region "Configure on hover ToolTip"

        /// <summary>
        /// Produces "Inbound rule: [alias/][segment/]field -&gt; table|field", where the alias and
        /// the message field pass through MessageHandling.GetMessageFieldNameFormatted.
        /// </summary>
        private string BuildInputToolTip()
        {
            StringBuilder strToolTip = new StringBuilder();

            strToolTip.Append("Inbound rule: ");

            // An empty alias or segment is left out along with its slash, so Segment "PID" with no
            // alias starts the path at "PID/".
            if( RuleInfo.Alias != "" )
            {
                strToolTip.Append( MessageHandling.GetMessageFieldNameFormatted( RuleInfo.Alias ) );
                strToolTip.Append( "/" );
            }

            if (RuleInfo.Segment != "")
            {
                strToolTip.Append( RuleInfo.Segment );
                strToolTip.Append( "/" );
            }
            strToolTip.Append( MessageHandling.GetMessageFieldNameFormatted( RuleInfo.MessageField ) );

            strToolTip.Append( " -> " );
            strToolTip.Append( RuleInfo.TableName );
            strToolTip.Append( "|" );
            strToolTip.Append( RuleInfo.TableField );

            return strToolTip.ToString();
        }

        /// <summary>
        /// Reverses the inbound layout so the table side comes first, and shows the alias and field
        /// without formatting.
        /// </summary>
        private string BuildOutputToolTip()
        {
            StringBuilder strToolTip = new StringBuilder();

            strToolTip.Append("Output rule: ");

            strToolTip.Append(RuleInfo.TableName);
            strToolTip.Append("|");
            strToolTip.Append(RuleInfo.TableField);

            strToolTip.Append( " -> " );

            if( RuleInfo.Alias != "" )
            {
                strToolTip.Append(RuleInfo.Alias);
                strToolTip.Append("/");
            }

            // Unlike the alias, the segment and its slash are always appended, so an empty segment
            // yields "-> /field".
            strToolTip.Append(RuleInfo.Segment);
            strToolTip.Append("/");
            strToolTip.Append(RuleInfo.MessageField);

            return strToolTip.ToString();
        }

        // build option here for ACK, always use IN direction for ACK mapping
        public string BuildToolTipText( bool IsACKMapping )
        {
            // An ACK mapping always gets the inbound text, and any direction other than eRuleIn
            // falls through to the output text.
            if ( IsACKMapping || AppInfo.CurrentDirection == RulesDirection.eRuleIn)
            {
                return BuildInputToolTip();
            }

            return BuildOutputToolTip();
        }

        #endregion

    }
}
