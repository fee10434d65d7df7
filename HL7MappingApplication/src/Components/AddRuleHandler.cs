/*
 * Delegate type taking a MsgRule and three flags, returning bool.
 */
using HL7MAPPING;

namespace HL7MappingApplication.Components
{
    public delegate bool AddRuleHandler(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded);
}
