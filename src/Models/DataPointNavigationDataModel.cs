using System;
using System.Collections.Generic;
using CyreRo.ServiceModels;

namespace CyreRo.Models
{
    /// <summary>
    /// DataPointNavigationData model.
    /// </summary>
    public class DataPointNavigationDataModel
    {
        /// <summary>
        /// Gets or sets the data point information.
        /// </summary>
        /// <value>
        /// The data point information.
        /// </value>
        public DatapointInfo DataPointInfo { get; set; }

        /// <summary>
        /// Gets or sets the selected date for entry
        /// </summary>
        /// <value>
        /// The selected date for entry
        /// </value>
        public DateTime? SelectedDateForEntry { get; set; }

        /// <summary>
        /// Gets or sets the date view data
        /// </summary>
        /// <value>
        /// The date view data
        /// </value>
        public List<DateModel> DateViewData { get; set; }

        /// <summary>
        /// Gets or sets the quick link id.
        /// </summary>
        /// <value>
        /// The quick link id.
        /// </value>
        public long QuickLinkId { get; set; }
    }
}
