/*
 * Holds bindable conduit length totals and a selection count for a view. Each property raises
 * PropertyChanged with its own name, and only when a new value differs from the stored one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is public, so outside code can raise notifications too. The setters below pass
        /// their names explicitly rather than relying on the caller-name default.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts enabled, while the numeric totals start at 0 and the text totals start empty.
        /// </summary>
        private bool _isEnabled = true;
        public bool isEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("isEnabled");
                }
            }
        }

        private double _totalLengthWithGaps;
        public double totalLengthWithGaps
        {
            get
            {
                return _totalLengthWithGaps;
            }
            set
            {
                // Doubles are compared exactly, so any tiny difference in a recomputed total
                // raises a notification, while assigning the identical value raises none.
                if (value != _totalLengthWithGaps)
                {
                    _totalLengthWithGaps = value;
                    NotifyPropertyChanged("totalLengthWithGaps");
                }
            }
        }

        private double _totalLengthWithoutGaps;
        public double totalLengthWithoutGaps
        {
            get
            {
                return _totalLengthWithoutGaps;
            }
            set
            {
                if (value != _totalLengthWithoutGaps)
                {
                    _totalLengthWithoutGaps = value;
                    NotifyPropertyChanged("totalLengthWithoutGaps");
                }
            }
        }

        private double _totalSelectionLength;
        public double totalSelectionLength
        {
            get
            {
                return _totalSelectionLength;
            }
            set
            {
                if (value != _totalSelectionLength)
                {
                    _totalSelectionLength = value;
                    NotifyPropertyChanged("totalSelectionLength");
                }
            }
        }

        /// <summary>
        /// The text forms are separate from the numeric totals. Setting one does not update the
        /// other, so both must be set to keep a bound view consistent.
        /// </summary>
        private string _strTotalLengthWithGaps = string.Empty;
        public string strTotalLengthWithGaps
        {
            get
            {
                return _strTotalLengthWithGaps;
            }
            set
            {
                if (value != _strTotalLengthWithGaps)
                {
                    _strTotalLengthWithGaps = value;
                    NotifyPropertyChanged("strTotalLengthWithGaps");
                }
            }
        }

        private string _strTotalLengthWithoutGaps = string.Empty;
        public string strTotalLengthWithoutGaps
        {
            get
            {
                return _strTotalLengthWithoutGaps;
            }
            set
            {
                if (value != _strTotalLengthWithoutGaps)
                {
                    _strTotalLengthWithoutGaps = value;
                    NotifyPropertyChanged("strTotalLengthWithoutGaps");
                }
            }
        }

        private string _strTotalSelectionLength = string.Empty;
        public string strTotalSelectionLength
        {
            get
            {
                return _strTotalSelectionLength;
            }
            set
            {
                if (value != _strTotalSelectionLength)
                {
                    _strTotalSelectionLength = value;
                    NotifyPropertyChanged("strTotalSelectionLength");
                }
            }
        }

        /// <summary>
        /// Typed as a double and follows the same exact-comparison rule before notifying.
        /// </summary>
        private double _selectedSegments;
        public double selectedSegments
        {
            get
            {
                return _selectedSegments;
            }
            set
            {
                if (value != _selectedSegments)
                {
                    _selectedSegments = value;
                    NotifyPropertyChanged("selectedSegments");
                }
            }
        }
    }
}
