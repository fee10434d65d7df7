/*
 * Delegate type taking old and new MsgRule plus ReloadList, returning bool.
 */
using HL7MAPPING;

namespace HL7MappingApplication.Components
{
    public delegate bool UpdateRuleHandler(MsgRule OldRule, MsgRule NewRule, bool ReloadList);
}
