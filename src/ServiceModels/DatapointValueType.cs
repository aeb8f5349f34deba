/*
 * Five value kinds with explicit numbers, Annotations being zero and default.
 */
namespace CyreRo.ServiceModels
{
    public enum DatapointValueType
    {
        Annotations = 0,
        Values = 1,
        EntryValues = 2,
        CountValues = 3,
        EntryCountValues = 4
    }
}
