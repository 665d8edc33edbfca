/*
 * Holds one bindable row of conduit bend-offset values for a view that listens to property
 * changes. Each numeric value has a separate display string stored on its own. Setting
 * ConduitSize, Offset or MinLength therefore does not update its display text, and callers must
 * set both. Every setter raises PropertyChanged with its own name, and only when the value
 * actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendOffset : INotifyPropertyChanged
    {
        private string _familyType = string.Empty;
        private double _conduitSize;
        private string _conduitSizeDisplay = string.Empty;
        private double _offset;
        private string _offsetDisplay = string.Empty;
        private double _minLength;
        private string _minLengthDisplay = string.Empty;
        /// <summary>
        /// Present starts true; the other fields start at zero or empty text.
        /// </summary>
        private bool _present = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FamilyType
        {
            get { return _familyType; }
            set
            {
                if (value != _familyType)
                {
                    _familyType = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Doubles are compared with exact inequality, so even a tiny rounding difference counts as
        /// a change. NaN never equals itself, so assigning NaN raises the event on every
        /// assignment.
        /// </summary>
        public double ConduitSize
        {
            get { return _conduitSize; }
            set
            {
                if (value != _conduitSize)
                {
                    _conduitSize = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string ConduitSizeDisplay
        {
            get { return _conduitSizeDisplay; }
            set
            {
                if (value != _conduitSizeDisplay)
                {
                    _conduitSizeDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double Offset
        {
            get { return _offset; }
            set
            {
                if (value != _offset)
                {
                    _offset = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string OffsetDisplay
        {
            get { return _offsetDisplay; }
            set
            {
                if (value != _offsetDisplay)
                {
                    _offsetDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double MinLength
        {
            get { return _minLength; }
            set
            {
                if (value != _minLength)
                {
                    _minLength = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string MinLengthDisplay
        {
            get { return _minLengthDisplay; }
            set
            {
                if (value != _minLengthDisplay)
                {
                    _minLengthDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool Present
        {
            get { return _present; }
            set
            {
                if (value != _present)
                {
                    _present = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
