using System;
using Xamarin.Forms;

namespace CyreRo.Models
{
    /// <summary>
    /// Datemodel
    /// </summary>
    public class DateModel : BindableObject
    {
        /// <summary>
        /// Gets or sets Date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets Data point value count
        /// </summary>
        public int? DataPointValueCount { get; set; }

        /// <summary>
        /// Gets or sets Data point count for the day.
        /// </summary>
        public int DataPointCount { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public DateTime TimeStamp { get; set; }
    }
}
