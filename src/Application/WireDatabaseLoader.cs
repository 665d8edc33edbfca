/*
 * Rebuilds the global wire database list. It makes sure the default workbook exists, resets the
 * list, adds one entry per .xlsx file in the configured folder, then adds the built-in default
 * database. Any exception is logged and shown, leaving the list with whatever was added before it.
 */
using System;
using System.IO;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Models;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.Stratus.Works.Revit.Application
{
	public static class WireDatabaseLoader
	{
		public static void LoadWireDatabases()
		{
			try
			{
				if (!Directory.Exists(LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY))
				{
					Directory.CreateDirectory(LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY);
				}
				if (!File.Exists(LocalFilePaths.STRATUS_WIREDATABASE_Default))
				{
					File.Copy(LocalFilePaths.STRATUSWIREDATABASEINSTALLLOCATION, LocalFilePaths.STRATUS_WIREDATABASE_Default);
				}
				WireDatabase.ResetGlobalWireDatabases();
                // An empty setting falls back to the standard folder and is written back to the
                // global settings.
                if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath))
                    WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath = LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY;

				if (Directory.Exists(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath))
				{
					foreach (string file in Directory.GetFiles(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath))
					{
						// The extension test ignores case. The name is the text after the last
						// backslash minus the five-character extension, e.g. a file named
						// Copper.XLSX gives Copper.
						if (file.ToUpper().EndsWith(".XLSX"))
						{
							string databaseName = file.Substring(file.LastIndexOf("\\")+1);
							databaseName = databaseName.Substring(0, databaseName.Length - 5);
							Models.WireDatabase.GlobalWireDatabases.Add(new Models.WireDatabase(databaseName, file, ""));
						}
					}
				}
                Models.WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
			}
			catch (Exception ex)
			{
				LogManager.Logger.Error(ex, "There was an unexpected error loading wire database Excel files.");
				MessageBox.Show("There was an unexpected error loading wire database Excel files.\n\n" + ex.ToString(), ApplicationData.APPNAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}
	}
}
