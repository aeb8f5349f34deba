using System;
using CyreRo.Helpers;
using Xamarin.Forms;

namespace CyreRo.Models
{
    /// <summary>
    /// Table data source model.
    /// </summary>
    public class TableDataSourceModel : BindableObject
    {
        /// <summary>
        /// Counter value.
        /// </summary>
        private double? _counterValue;

        /// <summary>
        /// Consumption value.
        /// </summary>
        private double? _consumptionValue;

        /// <summary>
        /// Gets or sets the index value.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the counter value.
        /// </summary>
        public double? CounterValue
        {
            // Setting a value also refreshes CounterValueString. The string property does not
            // raise change notification, so bindings are not refreshed by this setter.
            get => this._counterValue;
            set
            {
                this._counterValue = value;

                // Formatting happens only in this setter, so if CounterValueString is assigned
                // directly it can disagree with the stored number.
                this.CounterValueString = DataEntryHelper.FormatNumber(this._counterValue);
            }
        }

        /// <summary>
        /// Gets or sets the consumption value.
        /// </summary>
        public double? ConsumptionValue
        {
            get => this._consumptionValue;
            set
            {
                this._consumptionValue = value;

                // ConsumptionValueString is kept in step only through this setter, in the same way
                // as the counter value.
                this.ConsumptionValueString = DataEntryHelper.FormatNumber(this._consumptionValue);
            }
        }

        /// <summary>
        /// Gets or sets the counter value string.
        /// </summary>
        public string CounterValueString { get; set; }

        /// <summary>
        /// Gets or sets the consumption value.
        /// </summary>
        public string ConsumptionValueString { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
