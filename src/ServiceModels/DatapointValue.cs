/*
 * Stores one timestamped value of a datapoint, tagged with its kind and a reference timestamp.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyreRo.ServiceModels
{
    public class DatapointValue
    {
        /// <summary>
        /// Unlike in DatapointInfo, this flag has no Ignore attribute, so it is saved as a column.
        /// </summary>
        public bool IsSynced { get; set; } = true;

        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [ForeignKey(typeof(DatapointInfo))]
        public long DatapointId { get; set; }
        public long Timestamp { get; set; }
        public double Value { get; set; }
        public DatapointValueType Type { get; set; }
        public long ReferenceTimestamp { get; set; }
    }
}
