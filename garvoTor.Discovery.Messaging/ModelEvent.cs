/*
 * Kinds of change that a ModelMessage can report about a discovery model.
 */
namespace garvoTor.Discovery.Messaging
{
    public enum ModelEvent
    {
        Added,
        Cancelled,
        Deleted,
        Updated,
        LastExecutionTimeUpdated,
        Refreshed
    }
}
