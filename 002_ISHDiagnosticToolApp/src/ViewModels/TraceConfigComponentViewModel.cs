using System.Collections.ObjectModel;

namespace ISHDiagnosticTool.App.ViewModels
{
    /// <summary>
    /// Item of trace component view model
    /// </summary>
    public class TraceConfigComponentViewModel : BaseViewModel
    {
        /// <summary>
        /// name of the item
        /// </summary>
        private string name;

        /// <summary>
        /// component, use for check item
        /// </summary>
        private uint[] component;

        /// <summary>
        /// index of this item in component
        /// </summary>
        private int index;

        /// <summary>
        /// mask of this item
        /// </summary>
        private uint mask;

        /// <summary>
        /// parent item
        /// </summary>
        private TraceConfigComponentViewModel parent;

        /// <summary>
        /// Sub items
        /// </summary>
        private ObservableCollection<TraceConfigComponentViewModel> items;

        /// <summary>
        /// Initializes a new instance of the TraceConfigComponentViewModel class
        /// </summary>
        public TraceConfigComponentViewModel()
        {
            this.items = new ObservableCollection<TraceConfigComponentViewModel>();
        }

        /// <summary>
        /// Gets or sets Sub items
        /// </summary>
        public ObservableCollection<TraceConfigComponentViewModel> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// Gets or sets name of this item
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is checked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // Checked only when every bit of the mask is set, so partly set bits read as
                // unchecked.
                return (this.component[this.index] & this.mask) == this.mask;
            }

            set
            {
                if (value)
                {
                    this.component[this.index] |= this.mask;
                }
                else
                {
                    this.component[this.index] &= ~this.mask;
                }

                // Checking or unchecking a node sets all its children the same way.
                foreach (TraceConfigComponentViewModel item in this.items)
                {
                    item.IsChecked = value;
                }

                if (this.parent != null)
                {
                    bool needSetParent = true;
                    foreach (TraceConfigComponentViewModel item in this.parent.Items)
                    {
                        // Stays true only if every sibling has the same checked state as the first
                        // sibling.
                        needSetParent = needSetParent ? this.parent.Items[0].IsChecked == item.IsChecked : needSetParent;
                    }

                    if (needSetParent)
                    {
                        if (value)
                        {
                            // When all siblings agree, the parent's bits are set or cleared too.
                            // This writes to this item's index, so it assumes the parent uses the
                            // same array slot.
                            this.component[this.index] |= this.parent.Mask;
                        }
                        else
                        {
                            this.component[this.index] &= ~this.parent.Mask;
                        }
                    }

                    // A null property name refreshes every binding on the parent, so its checkbox
                    // shows the new state.
                    this.parent.RaisePropertyChanged(null);
                }

                this.RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Gets or sets component, use for check item
        /// </summary>
        public uint[] Component
        {
            get
            {
                return this.component;
            }

            set
            {
                this.component = value;
            }
        }

        /// <summary>
        /// Gets or sets index of this item in component
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }

            set
            {
                this.index = value;
            }
        }

        /// <summary>
        /// Gets or sets mask of this item
        /// </summary>
        public uint Mask
        {
            get
            {
                return this.mask;
            }

            set
            {
                this.mask = value;
            }
        }

        /// <summary>
        /// Gets or sets parent item
        /// </summary>
        public TraceConfigComponentViewModel Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                this.parent = value;
            }
        }
    }
}
