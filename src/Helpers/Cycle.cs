/*
 * Three cycle lengths, each mapped to a fixed explicit number.
 */
namespace CyreRo.Helpers
{
    public enum Cycle
    {
        Cycle_1_day=1814,
        Cycle_1_week=1816,
        Cycle_1_month=1818
    }
}
