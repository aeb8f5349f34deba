/*
 * Joins quick links to datapoints: each row pairs one quick link with one datapoint under its own
 * auto-incremented key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyreRo.ServiceModels
{
    public class QuickLinkDatapointInfo
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [ForeignKey(typeof(QuickLink))]
        public long QuickLinkId { get; set; }
        [ForeignKey(typeof(DatapointInfo))]
        public long DatapointId { get; set; }
    }
}
