/*
 * Delegate type taking a single MsgRule and returning nothing.
 */
using HL7MAPPING;

namespace HL7MappingApplication.Components
{
    public delegate void DeleteAllRulesByTableHandler(MsgRule rule);
}
