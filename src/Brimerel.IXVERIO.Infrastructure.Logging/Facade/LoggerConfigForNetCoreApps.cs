/*
 * Builds the application's logger from the LoggingOption section of the appsettings file found in
 * the entry assembly's folder. When that section exists, its Level and FilePrefix values choose
 * the filter level and the log file prefix. When it is absent, Information and the instance name
 * are used. The logger comes from the shared LoggerFactory singleton, so a later call that
 * resolves to the same prefix gets the logger built first. The logger's first message records
 * where the settings came from and which level applies.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;

namespace Brimerel.IXVERIO.Infrastructure.Logging.Facade
{
    public class LoggerConfigForNetCoreApps
    {
        private const string FilePrefixProperty = "FilePrefix";
        private const string LevelProperty = "Level";
        private const string LoggingOptionSection = "LoggingOption";

        public static ILogger BuildLogger(string instance, bool isLogToConsole)
        {
            // Null, empty or whitespace names are rejected before any folder or configuration
            // lookup.
            if (string.IsNullOrWhiteSpace(instance))
            {
                throw new ArgumentException(nameof(instance));
            }

            var entryAssemblyFolder = FileSystemUtilities.GetEntryAssemblyFolder();

            var section = NetCoreConfigUtils.GetConfigSection(entryAssemblyFolder,LoggingOptionSection);
            var logLevel = FilterLevels.Information;
            var filePrefix = instance;
            // Stays as the startup message only when no section is found; otherwise it is replaced
            // by the settings file path.
            var configFilePath = @"There are no appsettings.json file in " + entryAssemblyFolder+"!";

            if (section != null)
            {
                logLevel = GetConfiguredFilter(section);
                filePrefix = GetConfiguredFilePrefix(section, instance);
                var appSettingsFilePath = NetCoreConfigUtils.GetAppSettingsFilePath(entryAssemblyFolder);
                configFilePath = @"Config File Path=" + appSettingsFilePath+ ".";
            }
            // Logs always go under the default IxverioLogs folder, whatever the configuration
            // says.
            var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName,
                logLevel, isLogToConsole, filePrefix);

            logger.LogInformation($"{configFilePath} Filter Level: {logLevel}");

            return logger;
        }

        private static string GetConfiguredFilePrefix(IConfigurationSection section, string instance)
        {
            var filePrefix = section[FilePrefixProperty];
            if (!string.IsNullOrWhiteSpace(filePrefix))
            {
                return filePrefix;
            }

            return instance;
        }

        private static FilterLevels GetConfiguredFilter(IConfigurationSection section)
        {
           // A missing or unparsable Level falls back to Warning, not to the Information default
           // used when the whole section is absent.
           if (!Enum.TryParse(section[LevelProperty], out FilterLevels outputLevels))
           {
               return FilterLevels.Warning;
           }

           return outputLevels;
        }

    }
}
