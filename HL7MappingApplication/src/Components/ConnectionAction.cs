namespace HL7MappingApplication.Components
{
    /// <summary>
    /// What happened to a table view whose foreign-key lines are updated.
    /// </summary>
    public enum ConnectionAction
    {
        Add,
        Delete,
        Move
    }
}
