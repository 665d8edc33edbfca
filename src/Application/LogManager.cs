/*
 * Provides one shared logger, created on first access as a rolling file logger at Information
 * level.
 */
using System.IO;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.Application
{
	public static class LogManager
	{
		static ILogger? logger;

		public static ILogger Logger
		{
			get
			{
				if (logger == null)
				{
					var logEventType = LogEventType.Information;
					logger = Log4netLogger.CreateRollingFileLogger("Calrerel.Stratus.Works.Revit", GetLogFilePath(), logEventType);
				}
				return logger;
			}
		}

		/// <summary>
		/// Creates the log file's folder so the logger can write there on first use.
		/// </summary>
		static string GetLogFilePath()
		{
			var logFilePath = LocalFilePaths.STRATUSWORKSLOGPATH;
            var fi = new FileInfo(logFilePath);
            if (fi != null)
            {
                if (fi.Directory == null || !fi.Directory.Exists)
                    fi.Directory.Create();
            }

            return logFilePath;
		}
	}
}
