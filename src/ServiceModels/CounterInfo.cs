/*
 * Maps a meter's details to a SQLite table with an auto-incremented key per row, linked to its
 * datapoint through a SQLite-Net Extensions foreign key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyreRo.ServiceModels
{
    public class CounterInfo
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [ForeignKey(typeof(DatapointInfo))]
        public long DatapointId { get; set; }
        /// <summary>
        /// Nullable numbers store a missing value as null, while the two dates are plain longs that
        /// default to zero.
        /// </summary>
        public double? Constant { get; set; }
        public string Description { get; set; }
        public long InstallDate { get; set; }
        public double? InstallValue { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public double? RangeEnd { get; set; }
        public double? RangeStart { get; set; }
        public double? RangeWarning { get; set; }
        public long ReplaceDate { get; set; }
        public double? ReplaceValue { get; set; }
    }
}
