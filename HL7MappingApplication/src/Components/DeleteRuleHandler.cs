/*
 * Delegate type taking a MsgRule plus a ReloadList flag, returning nothing.
 */
using HL7MAPPING;
namespace HL7MappingApplication.Components
{
    public delegate void DeleteRuleHandler(MsgRule rule, bool ReloadList);
}
