namespace CyreRo.Models
{
    /// <summary>
    /// Datapoint value.
    /// </summary>
    public class DatapointValueModel
    {
        /// <summary>
        /// Gets or sets the timestamp for the value.
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value { get; set; }
    }
}
