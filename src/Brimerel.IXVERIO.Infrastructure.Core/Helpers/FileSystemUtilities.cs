/*
 * Finds and creates the folders the program works in. These are a folder that must exist, the
 * shared application-data folder plus the CompanyName subfolder, a Logs subfolder, and the folder
 * of the entry or executing assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class FileSystemUtilities
    {
        public const string CompanyName = "BrimerelFisher";

        public static string CheckAndCreateFolder(string folder, bool throwOnError = false)
        {
            if (Directory.Exists(folder))
            {
                return folder;
            }

            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                if (throwOnError)
                {
                    throw new Exception($"Cannot create '{folder}. {ex.Message}", ex);
                }

                // When creation fails and throwOnError is false, the process's current directory
                // is returned instead, which differs from the folder asked for.
                folder = Directory.GetCurrentDirectory();
            }
            return folder;
        }

        public static string GetBrimerelDataFolderName()
        {
            var commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(commonAppDataFolder, CompanyName);
        }

        public static string CreateLogFolder(string currentFolder, string logFolderName = "Logs")
        {
            return CheckAndCreateFolder(Path.Combine(currentFolder, logFolderName));
        }

        public static string GetEntryAssemblyFolder()
        {
            // GetEntryAssembly can return null, for example when called from unmanaged code, so
            // the executing assembly is the fallback.
            var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            return Path.GetDirectoryName(entryAssembly.Location);
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI; UriBuilder extracts its path and UnescapeDataString
                // turns escapes such as %20 back into spaces.
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
