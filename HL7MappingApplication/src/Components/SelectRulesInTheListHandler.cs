/*
 * Delegate type taking a MsgRule and an integer ByWhat selector.
 */
using HL7MAPPING;
namespace HL7MappingApplication.Components
{
    public delegate void SelectRulesInTheListHandler(MsgRule rule, int ByWhat);
}
