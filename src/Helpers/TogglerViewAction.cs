/*
 * Three toggle actions, with Datapoint as the zero default value.
 */
namespace CyreRo.Helpers
{
    public enum TogglerViewAction
    {
        Datapoint,
        Date,
        None
    }
}
