/*
 * Parameterless delegate type with no return value, for clearing rules.
 */
namespace HL7MappingApplication.Components
{
    public delegate void ClearRulesHandler();
}
