using System.Collections.Generic;
using CyreRo.ServiceModels;

namespace CyreRo.Models
{
    /// <summary>
    /// DatapointInfo model
    /// </summary>
    public class DatapointInfoModel : BaseModel
    {
        /// <summary>
        /// Current value.
        /// </summary>
        private string _currentValueLabel;

        /// <summary>
        /// Past value.
        /// </summary>
        private string _pastValueLabel;

        /// <summary>
        /// A value indicating whether table has been synced or not.
        /// </summary>
        private bool _isSynced;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatapointInfoModel"/> class.
        /// </summary>
        public DatapointInfoModel()
        {
            // A new model starts as synced; this is set through the property so that change
            // notification is raised.
            this.IsSynced = true;
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the datapointvalues.
        /// </summary>
        public List<DatapointValueModel> Values { get; set; }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        public string CurrentValueLabel
        {
            // Only the label properties and IsSynced raise change notification; the other
            // properties do not notify bindings when they change.
            get => this._currentValueLabel;
            set
            {
                this._currentValueLabel = value;
                this.OnPropertyChanged(nameof(this.CurrentValueLabel));
            }
        }

        /// <summary>
        /// Gets or sets the last value.
        /// </summary>
        public string PastValueLabel
        {
            get => this._pastValueLabel;
            set
            {
                this._pastValueLabel = value;
                this.OnPropertyChanged(nameof(this.PastValueLabel));
            }
        }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the last value.
        /// </summary>
        public string PastValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether table has been synced or not.
        /// </summary>
        /// <value>
        /// Whether table has been synced or not.
        /// </value>
        public bool IsSynced
        {
            get => this._isSynced;
            set
            {
                this._isSynced = value;
                this.OnPropertyChanged(nameof(this.IsSynced));
            }
        }

        /// <summary>
        /// Gets or sets the selected cycle.
        /// </summary>
        /// <value>
        /// The selected cycle.
        /// </value>
        public string Cycle { get; set; }

        /// <summary>
        /// Gets or sets the selected cycle Id.
        /// </summary>
        /// <value>
        /// The seleced cycle Id .
        /// </value>
        public long CycleId { get; set; }

        /// <summary>
        /// Gets or sets the cycle name.
        /// </summary>
        public string CycleName { get; set; }

        /// <summary>
        /// Gets or sets the data point info.
        /// </summary>
        /// <value>
        /// The data point info.
        /// </value>
        public DatapointInfo DataPointInfo { get; set; }
    }
}
