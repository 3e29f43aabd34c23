/*
 * Runs the API key installer as a separate dotnet process and checks what it prints and what it
 * leaves behind: a successful install writes a key ring file into the application's storage folder
 * and a log into the temp folder, a missing purpose is refused, and the -d switch reports a key
 * the machine does not hold.
 */
using System;
using System.Diagnostics;
using System.IO;
using Brimerel.IXVERIO.Communications.Helpers;
using Xunit;

namespace Brimerel.IXVERIO.Tests
{
    public class APIKeyInstallerTests
    {
        // Starts the installer as a user does and returns what it printed.
        private static string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "APIKeyInstaller.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and stall the child process.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        [Fact]
        public void InstallsKeyWithKeyRingInTheApplicationStore()
        {
            // A unique application name gives each run its own storage folder, which the finally
            // block deletes.
            var app = "Test" + Guid.NewGuid().ToString("N");
            var store = Utilities.GetStorageFolderPath(app);
            try
            {
                Assert.Contains("Program End Success", Run("-p", "Purpose", "-a", app, "-n", "TEST_KEY", "-k", "secret"));
                Assert.NotEmpty(Directory.GetFiles(store, "key-*.xml"));
                Assert.NotEmpty(Directory.GetFiles(Path.GetTempPath(), "*APIKeyInstaller_Log.txt"));
            }
            finally
            {
                Directory.Delete(store, true);
            }
        }

        [Fact]
        public void RefusesMissingPurpose()
        {
            Assert.Contains("Invalid protector purpose", Run("-a", "App", "-n", "TEST_KEY"));
        }

        [Fact]
        public void ShowReportsKeyNotStoredInMachine()
        {
            Assert.Contains("Cannot find TEST_MISSING_KEY in Machine!", Run("-p", "Purpose", "-a", "App", "-n", "TEST_MISSING_KEY", "-d"));
        }
    }
}
