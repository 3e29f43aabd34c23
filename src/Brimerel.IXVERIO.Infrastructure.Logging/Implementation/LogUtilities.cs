/*
 * Helpers for the Serilog setup. They read the default level from app settings, build the log
 * folder path under the data folder, and map FilterLevels onto a Serilog level switch. One also
 * echoes a message to the console while logging it.
 */
using Microsoft.Extensions.Logging;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;

namespace Brimerel.IXVERIO.Infrastructure.Logging.Implementation
{
    public class LogUtilities
    {
        public static FilterLevels GetConfiguredLevel()
        {
            // Information is passed as the fallback value for the LogLevel setting.
            return AppSettings.Instance.GetAppSettingsValue("LogLevel", FilterLevels.Information);
        }

        public static string GetLogFolderPath(string logFolder)
        {
            // The folder path is built under the data folder name and passed to
            // CheckAndCreateFolder, and that method's returned string is the result.
            return FileSystemUtilities.CheckAndCreateFolder(
                Path.Combine(FileSystemUtilities.GetBrimerelDataFolderName(), logFolder));
        }

        public static LoggingLevelSwitch GetSerilogLevelSwitch(FilterLevels level)
        {
            var levelSwitch = new LoggingLevelSwitch {MinimumLevel = LogEventLevel.Information};

            // Information is already the starting minimum, so the switch is returned unchanged.
            if (level == FilterLevels.Information)
            {
                return levelSwitch;
            }

            //Serilog levels from the top down:
            //Fatal
            //Error
            //Warning
            //Information
            //Debug
            //Verbose
            switch (level)
            {
                // Any level not matched below keeps the Information minimum. Critical maps to
                // Fatal and Trace to Verbose. With Warning, for example, Information and Debug
                // events are dropped while Warning, Error and Fatal pass.
                case FilterLevels.Debug:
                    levelSwitch.MinimumLevel = LogEventLevel.Debug;
                    break;
                case FilterLevels.Error:
                    levelSwitch.MinimumLevel = LogEventLevel.Error;
                    break;
                case FilterLevels.Warning:
                    levelSwitch.MinimumLevel = LogEventLevel.Warning;
                    break;
                case FilterLevels.Critical:
                    levelSwitch.MinimumLevel = LogEventLevel.Fatal;
                    break;
                case FilterLevels.Trace:
                    levelSwitch.MinimumLevel = LogEventLevel.Verbose;
                    break;
            }

            return levelSwitch;
        }

        public static void LogAndWriteMessage(ILogger logger, string message, Exception ex = null)
        {
            Console.WriteLine(message);
            if (ex != null)
            {
                logger.LogError(ex, message);
                // With an exception, the call waits for a key press before returning, so it blocks
                // until someone presses a key in the console.
                Console.WriteLine("Hit any key to continue...");
                Console.ReadKey();
                return;
            }
            logger.LogInformation(message);
        }
    }
}
