/*
 * Describes one mapping rule that links a message position (alias, segment, field, sequence
 * number, component, repetition, subcomponent) to a table column, with helpers to compare, order
 * and print rules. The position and table parts are read-only properties but can be replaced
 * through the Set methods, so a rule may change after it has been placed in a collection.
 * OpenedMessageFile is a separate holder for a file path and an active flag.
 */
using System.Collections.Generic;

namespace HL7MAPPING
{
    //===========
    public class MsgRule
    {
        private string _EventType;
        public string EventType
        {
            get { return _EventType; }
        }
        private string _MsgAlias;
        public string Alias
        {
            get { return _MsgAlias; }
        }
        private string _MsgSegment;
        public string Segment
        {
            get { return _MsgSegment; }
        }
        private string _MsgField;
        public string MessageField
        {
            get { return _MsgField; }
        }
        private string _TblName;
        public string TableName
        {
            get { return _TblName; }
        }
        private string _TblField;
        public string TableField
        {
            get { return _TblField; }
        }
        /// <summary>
        /// Comment is the only text member with a public setter, and IsEqual ignores it.
        /// </summary>
        private string _Comment="";
        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }
        private int _SeqNum;
        public int SequenceNum
        {
            get { return _SeqNum; }
        }

        private int _Component;
        public int Component
        {
            get { return _Component; }
        }

        private int _Repetition;
        public int Repetition
        {
            get { return _Repetition; }
        }

        private int _SubComponent;
        public int SubComponent
        {
            get { return _SubComponent; }
        }

        public MsgRule(string MsgAlias, string MsgSegment, string MsgField, int SeqNum, int Component, int Repetition, int SubComponent, string TblName, string TblField, string EvType, string Comment)
        {
            _MsgAlias = MsgAlias;
            _MsgSegment = MsgSegment;
            _MsgField = MsgField;
            _SeqNum = SeqNum;
            _Component = Component;
            _Repetition = Repetition;
            _SubComponent = SubComponent;
            _TblName = TblName;
            _TblField = TblField;
            _EventType = EvType;
            _Comment = Comment;
        }

        /// <summary>
        /// метод, определяющий равенство двух правил.
        /// </summary>
        public static bool IsEqual( MsgRule LeftRule, MsgRule RightRule)
        {
            // Equality ignores MessageField, EventType and Comment. Two rules at the same position
            // with the same target column count as equal even when their field text or event type
            // differ, and a null argument throws.
            if (LeftRule.Alias == RightRule.Alias
                && LeftRule.Segment == RightRule.Segment
                && LeftRule.SequenceNum == RightRule.SequenceNum
                && LeftRule.Component == RightRule.Component
                && LeftRule.SubComponent == RightRule.SubComponent
                && LeftRule.Repetition == RightRule.Repetition
                && LeftRule.TableName == RightRule.TableName
                && LeftRule.TableField == RightRule.TableField
                )
                return true;
            return false;
        }

        public bool IsEntireMessageRule()
        {
            // True only for a rule with an empty alias and segment, sequence number 0, and a
            // message field equal to its own event type; for example, event type X with field X
            // and no segment qualifies.
            return ( Alias == "" && Segment == "" && SequenceNum == 0 && MessageField == _EventType);
        }

        public void SetTableInfo(string TblName, string TblField)
        {
            _TblName = TblName;
            _TblField = TblField;
        }

        public void SetMessageInfo(string MsgAlias, string MsgSegment, string MsgField, int SeqNum)
        {
            _MsgAlias = MsgAlias;
            _MsgSegment = MsgSegment;
            _MsgField = MsgField;
            _SeqNum = SeqNum;
        }

        public void SetComponentRepetitionSubComponentInfo( int Comp, int Rep, int SubComp)
        {
            _Component = Comp;
            _Repetition = Rep;
            _SubComponent = SubComp;
        }

        public static int CompareRules(MsgRule x, MsgRule y)
        {
            // Orders by subcomponent first, then repetition, then component; a rule with
            // subcomponent 1 sorts after one with subcomponent 0 whatever their repetitions. It
            // returns 0 whenever those three match, regardless of segment or field, and fits the
            // Comparison delegate used by List.Sort.
            if (x.Repetition == y.Repetition && x.Component == y.Component && x.SubComponent == y.SubComponent)
            {
                return 0;
            }
            else if (x.SubComponent != y.SubComponent)
            {
                return x.SubComponent > y.SubComponent ? 1 : -1;
            }
            // Equal subcomponents are ordered by repetition, then by component.
            else if (x.Repetition != y.Repetition)
            {
                return x.Repetition > y.Repetition ? 1 : -1;
            }
            else
                return x.Component > y.Component ? 1 : -1;
        }

        public void SendToString(List<string> rules)
        {
            // Appends two lines to the caller's list. The first holds alias, segment, field, table
            // and column, cut or padded to 15, 15, 22, 15 and 15 characters and joined by '|'; the
            // second is a fixed dashed separator.
            rules.Add(FitToWidth(_MsgAlias, 15) + "|" + FitToWidth(_MsgSegment, 15) + "|" + FitToWidth(_MsgField, 22) + "|" +
                FitToWidth(_TblName, 15) + "|" + FitToWidth(_TblField, 15));
            rules.Add("-----------------------------------------------------------------------------------------");
        }

        public static string FitToWidth(string OrigStr, int CutTo)
        {
            // Longer strings are cut to CutTo characters and shorter ones padded with trailing
            // spaces: FitToWidth("ABC", 5) gives "ABC  " and FitToWidth("ABCDEFG", 5) gives
            // "ABCDE".
            if (OrigStr.Length > CutTo)
                return OrigStr.Substring(0, CutTo);
            else
            {
                string res = OrigStr;
                for (int Cnt = 1; Cnt <= (CutTo - OrigStr.Length); Cnt++)
                    res += " ";
                return res;
            }
        }
    }

    public class OpenedMessageFile
    {
        /// <summary>
        /// The path starts as an empty string until one is assigned; both the path and the active
        /// flag stay settable.
        /// </summary>
        private string _PathToFile="";
        public string PathToFile
        {
            get { return _PathToFile; }
            set { _PathToFile = value; }
        }
        private bool _IsActive;
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        public OpenedMessageFile(string pathToFile, bool isActive)
        {
            _PathToFile = pathToFile;
            _IsActive = isActive;
        }

    }
}
