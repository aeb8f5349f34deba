using System.Collections.Generic;

namespace CyreRo.Models
{
    /// <summary>
    /// Matrix info model.
    /// </summary>
    public class MatrixInfoModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether to IsSynced.
        /// </summary>
        public bool IsSynced { get; set; } = true;

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        public long Start { get; set; }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        public long End { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public List<DatapointInfoModel> Data { get; set; }
    }
}
