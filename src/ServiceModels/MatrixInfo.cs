/*
 * Stores a time range from Start to End for one quick link; the datapoints it shows and its sync
 * flag are not saved.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyreRo.ServiceModels
{
    public class MatrixInfo
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [Ignore]
        public bool IsSynced { get; set; } = true;

        [ForeignKey(typeof(QuickLink))]
        public long QuickLinkId { get; set; }
        public long Start { get; set; }
        public long End { get; set; }
        [Ignore]
        public List<DatapointInfo> Data { get; set; }
    }
}
