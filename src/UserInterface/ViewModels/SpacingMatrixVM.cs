/*
 * Groups the spacing rows for one conduit type. It announces only the replacement of the whole row
 * collection; ConduitType is a plain property that raises no notice.
 */
using Calrerel.Stratus.Works.Revit.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class SpacingMatrixVM : INotifyPropertyChanged
    {
        public SpacingMatrixVM()
        {
            _spacingData = new ObservableCollection<SpacingDataVM>();
        }

        public string ConduitType { get; set; }

        private ObservableCollection<SpacingDataVM> _spacingData;
        public ObservableCollection<SpacingDataVM> SpacingData
        {
            get { return _spacingData; }
            // Assigning the same collection instance raises no notice.
            set { if (_spacingData != value) { _spacingData = value; NotifyPropertyChanged("SpacingData"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
