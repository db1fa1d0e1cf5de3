using PelteRex;
using WpfResources.Utils;

namespace SensorViewer.Common.ViewModels
{
    public class AxisViewModel : BaseViewModel
    {
        private string _value;
        /// <summary>
        /// New axes are shown on the grid until turned off.
        /// </summary>
        private bool _isShownOnGridView = true;

        public AxisViewModel(string name, string value, string units = null)
        {
            Name = name;
            Value = value;
            Units = units;
        }

        public string Name { get; private set; }

        private string Units { get; set; }

        /// <summary>
        /// Combines the <see cref="Name"/> and <see cref="Units"/> in the following format:
        /// IF <see cref="Units"/> is not null OR EMPTY: [<see cref="Name"/>] [<see cref="Units"/>]
        /// ELSE : <see cref="Name"/>
        /// </summary>
        public string NameWithUnits
        {
            get
            {
                // Empty or null units give just the name, e.g. "Temp"; otherwise "Temp [C]".
                var unitsWithBrackets = Units.IsNullOrEmpty() ? string.Empty : " [" + Units + "]";

                return Name + unitsWithBrackets;
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public bool IsShownOnGridView
        {
            get { return _isShownOnGridView; }
            set
            {
                _isShownOnGridView = value;
                RaisePropertyChanged("IsShownOnGridView");
            }
        }
    }
}
