/*
 * Holds one column mapping rule between a data manager column and a feeder schedule column, with
 * Key, Import, Export and Updateable flags. Each setter stores the value and raises
 * PropertyChanged with the property's name only when the value actually differs, so bound views
 * get no events for assignments that change nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class FeederRule : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when none is passed; the setters here pass
        /// nameof explicitly, so the event names always match the public properties.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Private Vars
        private bool _key = false;
        private string _dataManagerColumns;
        private string _feederScheduleColumn;
        private bool _import = false;
        private bool _export = false;
        private bool _updateable = false;
        #endregion

        #region Public Properties
        public bool Key
        {
            get => _key;
            set
            {
                if (value != _key)
                {
                    _key = value;
                    NotifyPropertyChanged(nameof(Key));
                }
            }
        }
        public string DataManagerColumn
        {
            get => _dataManagerColumns;
            set
            {
                // != on strings compares by value, so assigning an equal string raises nothing,
                // while a change between null and empty does raise an event.
                if (value != _dataManagerColumns)
                {
                    _dataManagerColumns = value;
                    NotifyPropertyChanged(nameof(DataManagerColumn));
                }
            }
        }
        public string FeederScheduleColumn
        {
            get => _feederScheduleColumn;
            set
            {
                if (value != _feederScheduleColumn)
                {
                    _feederScheduleColumn = value;
                    NotifyPropertyChanged(nameof(FeederScheduleColumn));
                }
            }
        }
        public bool Import
        {
            get => _import;
            set
            {
                if (value != _import)
                {
                    _import = value;
                    NotifyPropertyChanged(nameof(Import));
                }
            }
        }
        public bool Export
        {
            get => _export;
            set
            {
                if (value != _export)
                {
                    _export = value;
                    NotifyPropertyChanged(nameof(Export));
                }
            }
        }
        public bool Updateable
        {
            get => _updateable;
            set
            {
                if (value != _updateable)
                {
                    _updateable = value;
                    NotifyPropertyChanged(nameof(Updateable));
                }
            }
        }
        #endregion
    }
}
