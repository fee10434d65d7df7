/*
 * Specialises MessageExecutor. The constructor passes its arguments unchanged to the base, one
 * override appends a missing-parent error text, and the other hands node-name classification to
 * the rules object's HL7 lookup.
 */
#region Using directives

using System;

#endregion

namespace HL7MAPPING
{

	//===========
	public class HL7ToDB : MessageExecutor
	{

		//-------
		public HL7ToDB(string ConnectionString, HL7Rules Rules, bool FromOutbound, string SegmentSeparator)
			: base(ConnectionString, Rules, FromOutbound, SegmentSeparator)
		{
		}

		//-------
		protected override void CheckParentExistence(string TableName, ref string ErrMess, ref bool result)
		{
			string AddStr = Environment.NewLine + "No one of '" + TableName + "' parent tables doesn't appear in mapping!!!" + Environment.NewLine;
			// Each table's message is added only once; later calls for the same table change
			// neither ErrMess nor result.
			if (!ErrMess.Contains(AddStr))
			{
				ErrMess += AddStr;
				result = false;
			}
		}

		//-------
		protected override NodeType WhatIsNodeName(string AliasToCheck, string SegmentToCheck, string FieldToCheck, int FldIdx, ref MsgRule rulEntry)
		{
			return _msgRules.WhatIsHL7NodeName(AliasToCheck, SegmentToCheck, FieldToCheck, FldIdx, ref rulEntry);
		}

	}
}
