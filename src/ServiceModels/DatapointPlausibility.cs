/*
 * Stores lower and upper limits plus warning thresholds for one datapoint in its own SQLite table;
 * a null limit means that bound is unset.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyreRo.ServiceModels
{
    public class DatapointPlausibility
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [ForeignKey(typeof(DatapointInfo))]
        public long DatapointId { get; set; }
        public double? Lowerlimit { get; set; }
        public double? LowerlimitWarning { get; set; }
        public double? UpperLimit { get; set; }
        public double? UpperLimitWarning { get; set; }
    }
}
