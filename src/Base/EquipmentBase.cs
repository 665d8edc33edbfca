/*
 * Base for project equipment records that carry source information from Excel or Revit and a list
 * of reconcile warnings. Setting Owner also gives each source-information entry a back-reference
 * to this object. Adding or removing a warning raises PropertyChanged for HasReconcileWarnings,
 * but only on instances built with an owner.
 */
using Newtonsoft.Json;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Base
{
    public abstract class EquipmentBase : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Leaves the property initializers in place and does not subscribe to ReconcileWarnings
        /// changes.
        /// </summary>
        protected EquipmentBase() { }

        protected EquipmentBase(Project owner)
        {
            Owner = owner;
            // Replaces the initializer-built collections, and the handler is attached to this new
            // warnings collection; Owner is set earlier, while SourceInformation is still an empty
            // list, so no back-references are assigned then.
            SourceInformation = new List<SourceInformationBase>();
            ReconcileWarnings = new ObservableCollection<string>();
            ReconcileWarnings.CollectionChanged += ReconcileWarnings_CollectionChanged;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods

        private void ReconcileWarnings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(HasReconcileWarnings));
        }

        #endregion

        #region Fields

        private Project _Owner;

        #endregion

        #region Properties

        public string Name { get; set; } = string.Empty;

        [JsonIgnore]
        public Project Owner
        {
            get
            {
                return _Owner;
            }
            // Only entries present when Owner is set get the back-reference; entries added or
            // lists assigned afterwards keep their own Owner.
            internal set
            {
                _Owner = value;

                if (SourceInformation != null)
                {
                    foreach (var info in SourceInformation)
                    {
                        info.Owner = this;
                    }
                }
            }
        }

        [JsonIgnore]
        public bool HasReconcileWarnings
        {
            get
            {
                return ReconcileWarnings.Any();
            }
        }

        /// <summary>
        /// These filters are re-evaluated on every read, so they track later changes to
        /// SourceInformation.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<SourceInformationBase> ExcelSourceInformation => SourceInformation.Where(x => x.SourceType == SourceType.Excel);

        [JsonIgnore]
        public IEnumerable<SourceInformationBase> RevitSourceInformation => SourceInformation.Where(x => x.SourceType == SourceType.Revit);

        [JsonIgnore]
        public bool SourceInfoContainsExcel => ExcelSourceInformation.Any();

        [JsonIgnore]
        public bool SourceInfoContainsRevit => RevitSourceInformation.Any();

        #endregion

        #region Methods

        public List<SourceInformationBase> SourceInformation { get; set; } = new List<SourceInformationBase>();

        public ObservableCollection<string> ReconcileWarnings { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// True when any Revit-sourced entry lists this exact id.
        /// </summary>
        public bool ContainsRevitSourceInfoFor(string sUniqueId)
        {
            foreach (var si in RevitSourceInformation)
            {
                if (si.UniqueIds.Contains(sUniqueId))
                {
                    return true;
                }
            }
            return false;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public virtual void NotifyPropertiesChanged()
        {
            //override as needed
        }

        #endregion
    }
}
