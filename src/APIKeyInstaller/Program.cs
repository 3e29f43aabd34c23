/*
 * Parses command-line options, then builds a key storage from the application name and protector
 * purpose, and uses it to optionally read back and print a stored value and to optionally store a
 * new API key under a given name. Control runs straight through Main: parse, validate, create
 * storage, decrypt if asked, then store if a key was given. Logger echoes each progress message to
 * the console and appends it to a per-day file in the temp folder.
 */
using CommandLine;
using System;
using System.IO;
using Brimerel.IXVERIO.Communications.Helpers;

namespace APIKeyInstaller
{ 
    class Program
    {
        static void Main(string[] args)
        {
            Logger("Starting APIKeyInstaller");
            string purpose = string.Empty;
            string apiKey = string.Empty;
            string appName = string.Empty;
            string name = string.Empty;
            bool decryptKey = false;

            Logger("Reading arguments");

            // WithParsed runs only when parsing succeeds; if it fails, the locals stay empty and
            // the purpose check below throws.
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed(x => { if (!string.IsNullOrEmpty(x.APIKey)) { apiKey = x.APIKey; } if (!string.IsNullOrEmpty(x.Purpose)) { purpose = x.Purpose; }  if (!string.IsNullOrEmpty(x.AppName)) { appName = x.AppName; } if (!string.IsNullOrEmpty(x.Name)) { name = x.Name; } decryptKey = x.Decrypt; });


            if (string.IsNullOrEmpty(purpose))
            {
                throw new Exception("Invalid protector purpose");
            }

            if (string.IsNullOrEmpty(appName))
            {
                throw new Exception("Invalid Application Name");
            }


            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Invalid keys storage Name");
            }

            Logger("Creating key storage for " + appName + " for " + purpose);
            var keystorage = Utilities.CreateKeyStorage(appName, purpose);

            // Decryption runs before installation, so with both -d and -k the value printed is the
            // one stored before this run's key is written.
            if (decryptKey)
            {
                var clearString = keystorage.RetrieveAndDecryptstring(name);

                System.Console.WriteLine("API Key: " + clearString);
            }

            if (!string.IsNullOrEmpty(apiKey))
            {
                Logger("Installing the API Key to " + keystorage.StorageFolder + ": ");

                // A false result is logged and then turned into an exception, so a failed store
                // ends the run before the success message.
                if (keystorage.ProtectAndStoreString(apiKey, name))
                {
                    Logger("Successfully stored key to " + name);
                }
                else
                {
                    Logger("Error installing the key");

                    throw new Exception("Could not create storage for " + name);
                }
            }
            else
            {
                Logger("No API Key to install");
            }

            Logger("Program End Success");
        }

        public static void Logger(string lines)
        {
            // Write the string to the Console
            System.Console.WriteLine(lines);

            string logpath = Path.GetTempPath();

            // Day and month are padded to two digits, so each date gets its own log file.
            string filename = DateTime.Now.Day.ToString("00") + DateTime.Now.Month.ToString("00") + DateTime.Now.Year.ToString() + "APIKeyInstaller_Log.txt";

            // Any failure opening or writing the log file is swallowed so logging cannot stop the
            // installer; the console line has already been written by then.
            try
            {
                // Write the content using StreamWriter
                System.IO.StreamWriter file = new System.IO.StreamWriter(logpath + filename, true);
                file.WriteLine(DateTime.Now.ToString() + ": " + lines);
                file.Close();
            }
            catch (System.Exception)
            {

            }
        }
    }

    /// <summary>
    /// Purpose, AppName and Name are Required, so the parser rejects runs without them; APIKey is
    /// optional, which allows a decrypt-only run.
    /// </summary>
    class Options
    {
        [Option('k', HelpText = "API Key to store")]
        public string APIKey { get; set; }

        [Option('p', Required = true, HelpText = "Protector Purpose")]
        public string Purpose { get; set; }

        [Option('a', Required = true, HelpText = "Application Name")]
        public string AppName { get; set; }

        [Option('n', Required = true, HelpText = "Key Storage Name")]
        public string Name { get; set; }

        [Option('d', Default = false, HelpText = "Decrypt key")]
        public bool Decrypt { get; set; }
    }

}
