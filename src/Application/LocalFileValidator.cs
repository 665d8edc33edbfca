/*
 * Makes sure the per-user settings file and the default wire database exist before they are read,
 * creating or copying them only when missing so existing files are kept. IO and access-denied
 * errors are logged and swallowed; other exceptions reach the caller.
 */
using System;
using System.IO;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Extensions;

namespace Calrerel.Stratus.Works.Revit.Application
{
	public static class LocalFileValidator
	{
		public static void ValidateLocalSettingsFileLocation()
		{
			try
			{
				if (!File.Exists(LocalFilePaths.WorksLocalSettingsFile))
				{
					LocalSettingsExtension.Save(new Models.LocalSettings());
				}
			}
			catch (IOException iex)
			{
				LogManager.Logger.Error(iex, iex.Message);
			}
			catch (UnauthorizedAccessException uex)
			{
				LogManager.Logger.Error(uex, uex.Message);
			}
		}
        public static void ValidateDefaultWireDatabase()
        {
			try
			{
				// The folder must exist before File.Copy can write the default workbook into it.
				if (!Directory.Exists(LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY))
				{
					Directory.CreateDirectory(LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY);
				}
				if (!File.Exists(LocalFilePaths.STRATUS_WIREDATABASE_Default))
				{
					File.Copy(LocalFilePaths.STRATUSWIREDATABASEINSTALLLOCATION, LocalFilePaths.STRATUS_WIREDATABASE_Default);
				}
			}
			catch (IOException iex)
			{
				LogManager.Logger.Error(iex, iex.Message);
			}
			catch (UnauthorizedAccessException uex)
			{
				LogManager.Logger.Error(uex, uex.Message);
			}
		}
	}
}
