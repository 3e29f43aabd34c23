/*
 * Finds appsettings.json in a given folder and returns one named section of it through
 * Microsoft.Extensions.Configuration, building a fresh configuration from the file on each call. A
 * missing file or any error is written to the console and gives null rather than an exception.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public static class NetCoreConfigUtils
    {
        public const string JsonAppSettingsFileName = "appsettings.json";

        public static string GetAppSettingsFilePath(string workingDirectory)
        {
            var jsonConfigFile = Path.Combine(workingDirectory, JsonAppSettingsFileName);
            if (!File.Exists(jsonConfigFile))
            {
                return null;
            }

            return jsonConfigFile;
        }

        public static IConfigurationSection GetConfigSection(string workingDirectory, string sectionName)
        {
            try
            {
                // GetAppSettingsFilePath returns null when the file is absent, so this test
                // catches a missing file.
                if (string.IsNullOrWhiteSpace(GetAppSettingsFilePath(workingDirectory)))
                {
                    Console.WriteLine($"There are no {JsonAppSettingsFileName} file in {workingDirectory}!");
                    return null;
                }

                // The file is read once and not watched, so each call starts no file watcher.
                var builder = new ConfigurationBuilder().SetBasePath(workingDirectory)
                    .AddJsonFile(JsonAppSettingsFileName, optional: true, reloadOnChange: false);

                var configurationRoot = builder.Build();

                // GetSection does not return null for an unknown name; it returns an empty
                // section, so a non-null result does not prove the section exists.
                return configurationRoot.GetSection(sectionName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}
