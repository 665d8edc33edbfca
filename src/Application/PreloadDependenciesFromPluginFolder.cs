/*
 * Loads Syncfusion WPF assemblies by full path from the folder of the given assembly, so later
 * references resolve to those copies. LocalPath turns the file URI into a file system path.
 */
using System;
using System.IO;
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Application
{
	public static class PreloadDependenciesFromPluginFolder //resolve Syncfusion dependencies from the same folders as the plugin
	{
		public static void Load(Uri assemblyUri)
		{
			try
			{
				var pluginFolder = new FileInfo(assemblyUri.LocalPath);
				if (pluginFolder.Directory == null)
				{
					return;
				}
				// Loading stops at the first failure, so assemblies listed after it are not
				// loaded; the exception is only logged.
				Assembly.LoadFrom(Path.Combine(pluginFolder.Directory.FullName, "Syncfusion.Shared.WPF.dll"));
				Assembly.LoadFrom(Path.Combine(pluginFolder.Directory.FullName, "Syncfusion.SfDiagram.WPF.dll"));
				Assembly.LoadFrom(Path.Combine(pluginFolder.Directory.FullName, "Syncfusion.SfGrid.WPF.dll"));
				Assembly.LoadFrom(Path.Combine(pluginFolder.Directory.FullName, "Syncfusion.Grid.WPF.dll"));
				Assembly.LoadFrom(Path.Combine(pluginFolder.Directory.FullName, "Syncfusion.Diagram.Wpf.dll"));
			}
			catch (Exception ex)
			{
				LogManager.Logger.Error(ex, "Exception in PreLoadDependenciesFromPluginFolder.");
			}
		}
    }
}
