/*
 * Lists the family types a user can pick as equipment parts and tracks which one is selected. The
 * constructor fills two collections with the same entries, and a UI can narrow the filtered list
 * while the full list stays intact. Selecting a part raises change notices for the selection and
 * for the derived flag that says whether anything is selected.
 */
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Data;
using System.Linq;
using Autodesk.Revit.DB;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class PartFamilyVM : INotifyPropertyChanged
    {
        private PartFamilyData _SelectedPartFamily;

        private ObservableCollection<PartFamilyData> _AvailablePartFamilies = new ObservableCollection<PartFamilyData>();

        private ObservableCollection<PartFamilyData> _FilteredPartFamilies = new ObservableCollection<PartFamilyData>();

        public PartFamilyVM(Autodesk.Revit.DB.Document doc)
        {
            // Families are sorted by name, so entries are grouped by family name; types within a
            // family keep the order GetFamilySymbolIds returns.
            var families = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.Family))
                .OrderBy(x => x.Name);

            foreach (Family family in families)
            {
                // Families with no category are skipped before the category check, which depends
                // on the global settings view model already being set.
                if (family.FamilyCategory != null && WorksApplication.SettingsViewModel.RevitDependentSettings.IsActiveEquipmentCategory(family.FamilyCategory.Id.IntegerValue))
                {
                    foreach (ElementId id in family.GetFamilySymbolIds())
                    {
                        var familySymbol = doc.GetElement(id) as FamilySymbol;
                        if (familySymbol != null)
                        {
                            // The two lists get separate PartFamilyData instances, so editing an
                            // entry in the filtered list does not change the available list.
                            AvailablePartFamilies.Add(new PartFamilyData() { FamilyName = family.Name, SymbolName = familySymbol.Name });
                            FilteredPartFamilies.Add(new PartFamilyData() { FamilyName = family.Name, SymbolName = familySymbol.Name });
                        } 
                    }
                }
            }
        }

        public ObservableCollection<PartFamilyData> AvailablePartFamilies
        {
            get { return _AvailablePartFamilies; }
            // The notice is raised only when a different collection instance is assigned; changes
            // inside the collection are reported by the collection itself.
            set { if (_AvailablePartFamilies != value) { _AvailablePartFamilies = value; NotifyPropertyChanged("AvailablePartFamilies"); } }
        }

        public ObservableCollection<PartFamilyData> FilteredPartFamilies
        {
            get { return _FilteredPartFamilies; }
            set { if (_FilteredPartFamilies != value) { _FilteredPartFamilies = value; NotifyPropertyChanged("FilteredPartFamilies"); } }
        }

        public PartFamilyData SelectedPartFamily
        {
            get { return _SelectedPartFamily; }
            // PartIsSelected is derived from the selection, so it is announced on every
            // assignment, even when the value is unchanged.
            set { _SelectedPartFamily = value; NotifyPropertyChanged("SelectedPartFamily"); NotifyPropertyChanged("PartIsSelected"); }
        }

        public bool PartIsSelected
        {
            get
            {
                return _SelectedPartFamily != null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
