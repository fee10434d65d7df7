/*
 * Enums for rule direction and how a node name matches rules.
 */
namespace HL7MAPPING
{
    public enum RulesDirection
    {
        Inbound,
        Outbound
    }

    public enum NodeType
    {
        Alias,
        Segment,
        Field,
        None
    }
}
