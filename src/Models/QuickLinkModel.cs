using CyreRo.ServiceModels;

namespace CyreRo.Models
{
    /// <summary>
    /// Quick link.
    /// </summary>
    public class QuickLinkModel : BaseModel
    {
        /// <summary>
        /// Backing field for <see cref="IsSynced"/>
        /// </summary>
        private bool _isSynced;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickLinkModel"/> class.
        /// </summary>
        public QuickLinkModel()
        {
            // New quick links start out synced, the same default that MatrixInfoModel uses.
            this.IsSynced = true;
        }

        /// <summary>
        /// Gets or sets the id of the quicklink.
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the quicklink.
        /// </summary>
        public string Name { get; set; }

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
                // Raising change notification here lets bound views show when the sync state
                // changes.
                OnPropertyChanged(nameof(this.IsSynced));
            }
        }

        /// <summary>
        /// Gets or sets the matrix details.
        /// </summary>
        public MatrixInfoModel MatrixDetails { get; set; }

        /// <summary>
        /// Gets or sets the matrix info.
        /// </summary>
        public MatrixInfo MatrixInfo { get; set; }
    }
}
