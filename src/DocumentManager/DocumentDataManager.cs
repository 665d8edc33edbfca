/*
 * Keeps one DocumentData per open project document, keyed by path or title, and tracks which key
 * is current. SetCurrentDocument rebuilds the settings view model, moves any stored settings
 * profiles into global settings, and on a new key hooks the save events, creates the document's
 * data once and raises DocumentSwitched. Save events call SaveDataToDocument, which first updates
 * a local JSON mapping file and then stores the settings, schematic and pull data in one
 * transaction. State is shared through the Instance singleton and static WorksApplication members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.DocumentManager.Mappings;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Managers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using Newtonsoft.Json;
using Document = Autodesk.Revit.DB.Document;

namespace Calrerel.Stratus.Works.Revit.DocumentManager
{
    /// <summary>
    /// Created lazily on first access to Instance; the private constructor leaves that property as
    /// the only way to get an instance.
    /// </summary>
    class DocumentDataManager
    {
        /// <summary>
        /// Set on every accepted SetCurrentDocument call, even when the key has not changed.
        /// </summary>
        public static Document Document { get; set; }

        /// <summary>
        /// Keyed by GetDocumentKey; entries are created in SetCurrentDocument, removed by
        /// CloseDocument and moved by ChangeDocumentKey.
        /// </summary>
        private readonly Dictionary<string, DocumentData> _documentDataMap;
        /// <summary>
        /// Null until the first switch and set back to null when the current document is closed.
        /// </summary>
        private string _currentDocumentKey;

        private DocumentDataManager()
        {
            _documentDataMap = new Dictionary<string, DocumentData>();
        }

        private static DocumentDataManager _instance;

        /// <summary>
        /// Also returns null when the key was recorded but the licence check in SetCurrentDocument
        /// stopped before any data was created for it.
        /// </summary>
        public DocumentData CurrentDocumentData
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentDocumentKey) && _documentDataMap.ContainsKey(_currentDocumentKey))
                {
                    return _documentDataMap[_currentDocumentKey];
                }

                return null;
            }
        }

        public static DocumentDataManager Instance
        {
            get
            {
                return _instance ?? (_instance = new DocumentDataManager());
            }
        }

        /// <summary>
        /// True when a SettingsProfileData entity can be read from the project information.
        /// </summary>
        public bool DoesSettingsDataExist(Document document)
        {
            return document.ProjectInformation.GetEntity<SettingsProfileData>() != null ? true : false;
        }



        /// <summary>
        /// overrideDocComparison set to true forces the event re-hook, data lookup and
        /// DocumentSwitched event even when the same document is already current.
        /// </summary>
        public void SetCurrentDocument(Document document, bool overrideDocComparison)
        {
            // Null and family documents leave all state unchanged.
            if (document == null || document.IsFamilyDocument)
                return;

            Document = document;

            // Track active Revit document
            WorksApplication.ActiveRevitDocument = document;

            // Setup Settings View Model
            WorksApplication.SettingsViewModel = new SettingsViewModel();
            // A new view model is built on every call, so its GlobalSettings are resolved again
            // below from the profile, the document or defaults.
            WorksApplication.SettingsViewModel.RevitDependentSettings = new RevitDependentSettings(WorksApplication.UIControlledApplication);
            WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication = document.Application;

            if (DoesSettingsDataExist(document))
            {
                SettingsProfileData settingsProfileData = document.ProjectInformation.GetEntity<SettingsProfileData>();
                if (settingsProfileData != null)
                {
                    List<SettingsProfile> settingsProfileList = new List<SettingsProfile>();
                    // If several profiles are marked as selected, the last one in the list wins;
                    // an empty list leaves the entity in place.
                    settingsProfileList = JsonConvert.DeserializeObject<List<SettingsProfile>>(settingsProfileData.Data);
                    if (settingsProfileList.Count > 0)
                    {
                        foreach (SettingsProfile settings in settingsProfileList)
                        {
                            if (settings.IsSelected)
                            {
                                WorksApplication.SettingsViewModel.GlobalSettings = settings.GlobalSettings;
                            }
                        }

                        // The profile entity is deleted in its own committed transaction, so this
                        // migration runs only once per document.
                        using (Transaction tran = new Transaction(document, "Remove Existing Profiles"))
                        {
                            tran.Start();
                            document.ProjectInformation.DeleteEntity<SettingsProfileData>();
                            tran.Commit();
                        }
                    }
                }
            }

            // Try and retrieve global settings from document
            GlobalSettings settings1 = GlobalSettings.Retrieve(document) ?? null;

            // Set global schedule search settings
            if (settings1 != null)
            {
                // Settings stored in the document take precedence over those taken from a migrated
                // profile.
                WorksApplication.SettingsViewModel.GlobalSettings = settings1;
            }
            else
            {
                // Defaults are created only when neither the document nor a profile supplied
                // settings.
                if (WorksApplication.SettingsViewModel.GlobalSettings == null)
                    WorksApplication.SettingsViewModel.GlobalSettings = new GlobalSettings();
            }

            // Load wire databases
            WireDatabaseLoader.LoadWireDatabases();

            // Setup Parameter Updater
            WorksApplication.ParameterUpdater = new ParameterUpdater(document, WorksApplication.UIControlledApplication.ActiveAddInId);

            // The key is compared before _currentDocumentKey is updated; calling again for the
            // current document without the override skips everything below.
            string documentKey = GetDocumentKey(document);
            if (_currentDocumentKey != documentKey || overrideDocComparison == true)
            {
                // Store saving event on document
                document.DocumentSaving -= document_DocumentSaving;
                // Removing the handler before adding it keeps exactly one subscription, however
                // many times the same document is switched to.
                document.DocumentSaving += document_DocumentSaving;

                // Store saving event on document
                document.DocumentSavingAs -= document_DocumentSavingAs;
                document.DocumentSavingAs += document_DocumentSavingAs;

                // The key is recorded before the licence check, so an unlicensed session still
                // tracks the current key but CurrentDocumentData stays null.
                _currentDocumentKey = GetDocumentKey(document);

                // Verify licensing
                if (WorksApplication.LicenseManager.ApplicationIsLicensed == false)
                    return;

                // Data is created only the first time a key is seen, so the legacy-parameter
                // prompt appears at most once per key while it stays in the map.
                if (!_documentDataMap.ContainsKey(documentKey))
                {
                    // Create new document data

                    DocumentData documentData = new DocumentData(document, false);
                    _documentDataMap[documentKey] = documentData;
                    CopyLegacyWirePullParameters(document);
                }

                // Post document switched event
                OnDocumentDataSwitched(_documentDataMap[documentKey]);

                // Set Revit Settings
                if (WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication == null)
                {
                    WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication = document.Application;
                }

                // Track active Revit document
                WorksApplication.ActiveRevitDocument = document;

                // Load wire databases
                WireDatabaseLoader.LoadWireDatabases();
            }
        }



        /// <summary>
        /// Asks the user before copying legacy Wire Pull values; answering No or having no legacy
        /// parameters leaves the document untouched, and any error is logged instead of rethrown.
        /// </summary>
        private static void CopyLegacyWirePullParameters(Document document)
        {
            try
            {
                LegacyParameterManager legacyParameterManager = new LegacyParameterManager(document, LogManager.Logger);
                // The || short-circuits, so the dialog is shown only when legacy parameters exist.
                if (!legacyParameterManager.HasLegacyParameters() ||
                    MessageBox.Show(
                        "This project contains old Wire Pull parameters.\n\nWould you like to copy values from the old parameters to the current parameters?",
                        ApplicationData.APPNAME, MessageBoxButton.YesNo,
                        MessageBoxImage.Information) != MessageBoxResult.Yes)
                {
                    return;
                }

                using (Transaction tran = new Transaction(document, $"{ApplicationData.APPNAME} Copy Wire Pull Parameter Values"))
                {
                    tran.Start();
                    legacyParameterManager.UpdateParameterValues();
                    tran.Commit();

                    // Runs only after the commit, so the idling data is cleared only once the
                    // values have been written.
                    WorksApplication.SettingsViewModel.RevitDependentSettings.ClearIdlingEventData();
                    MessageBox.Show("Parameter value copy complete.", ApplicationData.APPNAME, MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "Unable to copy legacy Wire Pull parameters.");
            }
        }

        /// <summary>
        /// Unsaved documents have an empty PathName and fall back to the title, such as "Project1",
        /// so the key changes on the first save; ChangeDocumentKey can move the entry to the new
        /// key.
        /// </summary>
        public static string GetDocumentKey(Document document)
        {
            string documentKey = document.PathName;
            if (string.IsNullOrEmpty(documentKey))
                documentKey = document.Title;

            return documentKey;
        }

        /// <summary>
        /// Both save handlers store the document being saved, which need not be the current one.
        /// </summary>
        private void document_DocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            SaveDataToDocument(e.Document);
        }

        private void document_DocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            SaveDataToDocument(e.Document);
        }

        public class DocumentSwitchedEventArgs : EventArgs
        {
            public DocumentData CurrentDocumentData { get; private set; }
            public DocumentSwitchedEventArgs(DocumentData currentDocumentData)
            {
                CurrentDocumentData = currentDocumentData;
            }
        }

        /// <summary>
        /// Replaces the document's data with reset data and stores it; creating that reset data
        /// also replaces the shared global settings with new defaults.
        /// </summary>
        public void ClearDataFromDocument(Document document)
        {
            // Clear Data in Document Data
            var documentKey = GetDocumentKey(document);
            if (_documentDataMap.ContainsKey(documentKey))
            {
                _documentDataMap[documentKey] = new DocumentData(document, true);
            }

            // Retrieve Document Data
            try
            {
                // Reads the passed document's data; null here ends up in the catch.
                DocumentData data;
                _documentDataMap.TryGetValue(documentKey, out data);

                using (Transaction tran = new Transaction(document, $"{ApplicationData.APPNAME} Store Document Data"))
                {
                    // Runs before tran.Start, so the JSON file update stays in place even if a
                    // later Store call throws and the transaction is not committed.
                    WriteSetupDocumentManager();

                    tran.Start();

                    // Settings, schematic and pull data are stored in one transaction, so they are
                    // committed together.
                    data.GlobalSettings.Store(document);
                    data.ElectricalSchematic.Store();
                    data.PullCalculator.Store();

                    tran.Commit();

                    // Update Configuration Button to show system is not setup
                    WorksApplication.DockableElectricalSchematic.CheckConfigurationState();
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "Unable to store electrical data in document's project information.");
            }
        }

        /// <summary>
        /// Documents without an entry in the map, such as those opened while unlicensed, are
        /// skipped without writing anything.
        /// </summary>
        public void SaveDataToDocument(Document document)
        {
            var documentKey = GetDocumentKey(document);

            DocumentData data;
            if (!_documentDataMap.TryGetValue(documentKey, out data))
            {
                return;
            }

            try
            {
                using (Transaction tran = new Transaction(document, $"{ApplicationData.APPNAME} Store Document Data"))
                {
                    WriteSetupDocumentManager();

                    tran.Start();
                    // For the current document, the live settings from the view model replace the
                    // stored reference before saving.
                    if (documentKey == _currentDocumentKey)
                        data.GlobalSettings = WorksApplication.SettingsViewModel.GlobalSettings;
                    // Storage errors are logged and not rethrown, so the Revit save itself
                    // continues.
                    data.GlobalSettings.Store(document);
                    data.ElectricalSchematic.Store();
                    data.PullCalculator.Store();
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "Unable to store electrical data in document's project information.");
            }
        }

        /// <summary>
        /// Raised by SetCurrentDocument with the map entry for the document being switched to.
        /// </summary>
        public event EventHandler<DocumentSwitchedEventArgs> DocumentSwitched;
        private void OnDocumentDataSwitched(DocumentData documentData)
        {
            DocumentSwitched?.Invoke(this, new DocumentSwitchedEventArgs(documentData));
        }

        /// <summary>
        /// WorksApplication.SchematicControl is cleared whichever document is closed, not only the
        /// current one.
        /// </summary>
        internal void CloseDocument(string documentKey)
        {
            _documentDataMap.Remove(documentKey);

            if (_currentDocumentKey == documentKey)
            {
                _currentDocumentKey = null;
            }

            WorksApplication.SchematicControl = null;
        }

        /// <summary>
        /// Does nothing when previousKey is missing; an existing entry under newKey is overwritten.
        /// </summary>
        internal void ChangeDocumentKey(string previousKey, string newKey)
        {
            if (_documentDataMap.ContainsKey(previousKey))
            {
                var documentData = _documentDataMap[previousKey];
                _documentDataMap.Remove(previousKey);
                _documentDataMap[newKey] = documentData;

                if (_currentDocumentKey == previousKey)
                {
                    _currentDocumentKey = newKey;
                }
            }
        }

        /// <summary>
        /// Upserts a mapping for the active document's title in a local JSON file and writes the
        /// file back; it does nothing when there is no active document.
        /// </summary>
        public void WriteSetupDocumentManager() 
        {
            if (WorksApplication.ActiveRevitDocument != null)
            {

                string path = LocalFilePaths.StratusWorksDocumentManagerSetupFile;

                SetupDocumentManager setupDocumentManager;

                // Check if file exists and deserialize it
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    // Json.NET builds SetupDocumentManager through its single constructor,
                    // matching the "username" parameter to the Username property.
                    setupDocumentManager = JsonConvert.DeserializeObject<SetupDocumentManager>(json, new JsonSerializerSettings() {  TypeNameHandling = TypeNameHandling.None });
                }
                else
                {
                    // Create a new SetupDocumentManager if file doesn't exist
                    setupDocumentManager = new SetupDocumentManager(WorksApplication.ActiveRevitDocument.Application.Username);
                }

                // Ensure SetupUpFileMappings is not null and is mutable
                List<SetupFileMapping> setupFileMappings;
                if (setupDocumentManager.SetupUpFileMappings != null)
                {
                    // The array is copied into a list so a new mapping can be added; it is turned
                    // back into an array before serializing.
                    setupFileMappings = setupDocumentManager.SetupUpFileMappings.ToList();
                }
                else
                {
                    setupFileMappings = new List<SetupFileMapping>();
                }

                // Check if the Title already exists in SetupUpFileMappings
                SetupFileMapping targetedMapping = setupFileMappings.FirstOrDefault(x => x.FileName == WorksApplication.ActiveRevitDocument.Title);

                // Matching is by title, not path, so two documents with the same title share one
                // mapping entry.
                if (targetedMapping != null)
                {
                    // Update existing mapping
                    targetedMapping.TimeStamp = DateTime.Now;
                    targetedMapping.SetupFileLocation = LocalFilePaths.STRATUSWORKSSETUPFILE;
                }
                else
                {
                    // Add new mapping
                    targetedMapping = new SetupFileMapping
                    {
                        FileName = WorksApplication.ActiveRevitDocument.Title,
                        SetupFileLocation = LocalFilePaths.STRATUSWORKSSETUPFILE,
                        TimeStamp = DateTime.Now
                    };
                    setupFileMappings.Add(targetedMapping);
                }

                // Update SetupUpFileMappings and serialize
                setupDocumentManager.SetupUpFileMappings = setupFileMappings.ToArray(); ;
                var serializedJson = JsonConvert.SerializeObject(setupDocumentManager);
                // The whole file is rewritten on each call, replacing what was read above.
                File.WriteAllText(path, serializedJson);
            }

        }

    }

        /// <summary>
        /// Shape of the local JSON file: the Revit user name and its array of
        /// document-to-setup-file mappings.
        /// </summary>
        public class SetupDocumentManager
    {
        public string Username { get; set; }

        public SetupFileMapping[] SetupUpFileMappings { get; set; }

        public SetupDocumentManager(string username)
        {
            Username = username;
        }

    }
}
