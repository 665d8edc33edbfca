/*
 * Holds the global, Revit-dependent and local settings objects for binding. The constructor
 * creates defaults and then replaces the local settings with those loaded from the local settings
 * file when loading succeeds. If loading fails, the default local settings are kept.
 */
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private GlobalSettings _globalSettings;
        private RevitDependentSettings _revitDependentSettings;
        private LocalSettings _localSettings;

        public SettingsViewModel()
        {
            GlobalSettings = new GlobalSettings();
            RevitDependentSettings = new RevitDependentSettings(WorksApplication.UIControlledApplication);
            LocalSettings = new LocalSettings();

            // The current default instance is handed to Load, and its result replaces it only on
            // Success.
            MethodResult<LocalSettings> result = LocalSettingsExtension.Load(LocalSettings, LocalFilePaths.WorksLocalSettingsFile);

            if (result.Status == Enums.MethodResultStatus.Success)
            {
                LocalSettings = result.Value;
            }
        }

        public GlobalSettings GlobalSettings
        {
            get { return _globalSettings; }
            // SetProperty raises a notice only when the reference changes, and OnPropertyChanged
            // then raises another one unconditionally. A change therefore produces two notices,
            // and an unchanged assignment produces one.
            set { SetProperty(ref _globalSettings, value, null, nameof(GlobalSettings)); OnPropertyChanged(nameof(GlobalSettings)); }
        }

        public RevitDependentSettings RevitDependentSettings
        {
            get { return _revitDependentSettings; }
            set { SetProperty(ref _revitDependentSettings, value, null, nameof(RevitDependentSettings)); OnPropertyChanged(nameof(RevitDependentSettings)); }
        }

        public LocalSettings LocalSettings
        {
            get { return _localSettings; }
            set { SetProperty(ref _localSettings, value, null, nameof(LocalSettings)); OnPropertyChanged(nameof(LocalSettings)); }
        }
    }
}
