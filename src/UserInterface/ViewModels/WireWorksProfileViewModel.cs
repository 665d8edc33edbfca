/*
 * Wraps a wire profile model for display and editing. Name, IsInActive and IsSelected read and
 * write the model directly. TempName is a separate edit buffer that is seeded from the model's
 * name and raises NameChanged on every assignment. IsEditable and IsRenameEnabled are view-only
 * flags, and IsDefault is a plain property with no change notice.
 */
using Calrerel.Electrical.WPF.Styles.MVVM;
using Calrerel.Stratus.Works.Revit.Interfaces;
using System;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class WireWorksProfileViewModel : Wrapper<IWireWorksProfile>, IFeatureProfileViewModel
    {
        #region Events
        /// <summary>
        /// Raised with this view model as both sender and argument whenever TempName is set, so
        /// listeners react to the edit buffer rather than to Name.
        /// </summary>
        public event EventHandler<IFeatureProfileViewModel> NameChanged;
        #endregion

        #region Properties
        public string Name
        {
            get 
            {  
                return Model.Name; 
            }
            set
            {
                // Writing Name changes the model immediately and always raises the notice, even
                // when the value is unchanged.
                Model.Name = value;
                OnPropertyChanged("Name");
            }
        }

        private bool _isEditable = false;
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                if(_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        private string _tempName;
        public string TempName
        {
            get 
            {  
                return _tempName; 
            }
            set
            {
                _tempName = value;
                // NameChanged fires before the property notice and on every assignment, even with
                // an equal value. The first assignment comes from the constructor, before anyone
                // can subscribe.
                NameChanged?.Invoke(this, this);
                OnPropertyChanged("TempName");
            }
        }

        private bool _isRenameEnabled = false;
        public bool IsRenameEnabled
        {
            get { return _isRenameEnabled; }
            set { _isRenameEnabled = value;  OnPropertyChanged("IsRenameEnabled"); }
        }
        #endregion
        #region Wrapped Properties
        public override IWireWorksProfile Model { get; }

        public bool IsInActive
        {
            get { return Model.IsInActive; }
            set 
            {
                // The model is written and the notice is raised only when the value actually
                // differs.
                if(Model.IsInActive != value)
                {
                    Model.IsInActive = value; 
                    OnPropertyChanged("IsInActive");
                }
            }
        }

        public bool IsSelected
        {
            get { return Model.IsSelected; }
            set 
            {
                if (Model.IsSelected != value)
                {
                    Model.IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsDefault { get; set; }
        #endregion

        public WireWorksProfileViewModel(IWireWorksProfile profileModel)
        {
            // Model must be set before TempName, because TempName is seeded from the profile's
            // name.
            Model = profileModel;
            TempName = profileModel.Name;
        }
    }
}
