/*
 * Holds one datapoint's latest readings as pairs of a value and its timestamp, for plain, entry,
 * count and entry-count values, with no table mapping.
 */
namespace CyreRo.ServiceModels
{
    public class AcquisitionData
    {
        /// <summary>
        /// Starts true, so a new instance counts as synced until code clears it.
        /// </summary>
        public bool IsSynced { get; set; } = true;

        public long CountValueTimestamp { get; set; }
        public long EntryCountTimestamp { get; set; }
        public double CountValue { get; set; }
        public long ValueTimestamp { get; set; }
        public long EntryValueTimestamp { get; set; }
        public double EntryValue { get; set; }
        public long DatapointId { get; set; }
        public double EntryCountValue { get; set; }
        public double Value { get; set; }
    }
}
