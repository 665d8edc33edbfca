/*
 * Describes a feeder schedule source, namely its file path, the row holding the column headers and
 * its FeederRule mappings, and raises PropertyChanged whenever one of them actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class FeederSchedule : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Private Vars
        private string _filePath;
        /// <summary>
        /// The header row defaults to 1.
        /// </summary>
        private int _headerRow = 1;
        private List<FeederRule> _feederRules;
        #endregion

        #region Public Props
        public string FilePath
        {
            get => _filePath;
            set
            {
                if (value != _filePath)
                {
                    _filePath = value;
                    NotifyPropertyChanged(nameof(FilePath));
                }
            }
        }

        public int HeaderRow
        {
            get => _headerRow;
            set
            {
                if (value != _headerRow)
                {
                    _headerRow = value;
                    NotifyPropertyChanged(nameof(HeaderRow));
                }
            }
        }
        public List<FeederRule> FeederRules
        {
            get => _feederRules;
            set
            {
                // Lists are compared by reference, so only assigning a different list raises the
                // event; adding or removing rules in the current list raises nothing.
                if (value != _feederRules)
                {
                    _feederRules = value;
                    NotifyPropertyChanged(nameof(FeederRules));
                }
            }
        }
        #endregion

    }
}
