using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Brimerel.IXVERIO.Communications.Helpers.Exceptions;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Microsoft.Extensions.Configuration;

namespace Brimerel.IXVERIO.Communications.Hosting
{
    /// <summary>
    /// Start-up settings shared by the hosts, read from the Hosting section of the appsettings.json
    /// beside the entry assembly.
    /// </summary>
    public static class HostingUtilities
    {
        public const int DefaultIdentityPort = 5001;
        private const string HostingSection = "Hosting";
        private const string StandaloneSwitch = "--standalone";
        private const string NoVerboseSwitch = "--noverbose";

        public static int GetIdentityPort =>
            int.TryParse(GetHostingSection()?["IdentityPort"], out var port) ? port : DefaultIdentityPort;

        /// <summary>
        /// Takes the two switches out of args, so the rest can go on to the web host.
        /// </summary>
        public static void ParseArgsForStandalone(ref string[] args, out bool standAlone, out bool noVerbose)
        {
            standAlone = args.Contains(StandaloneSwitch);
            noVerbose = args.Contains(NoVerboseSwitch);
            args = args.Where(arg => arg != StandaloneSwitch && arg != NoVerboseSwitch).ToArray();
        }

        /// <summary>
        /// The certificate file is relative to the entry assembly's folder.
        /// </summary>
        public static X509Certificate2 GetX509Certificate2()
        {
            var section = GetHostingSection();
            var certificateFile = Path.Combine(FileSystemUtilities.GetEntryAssemblyFolder(),
                section?["CertificateFile"] ?? string.Empty);
            try
            {
                return X509CertificateLoader.LoadPkcs12FromFile(certificateFile, section?["CertificatePassword"]);
            }
            catch (Exception e)
            {
                throw new IxverioCertificateException($"Cannot load the certificate file '{certificateFile}': {e.Message}", e);
            }
        }

        /// <summary>
        /// Each call loads the file anew, so a caller reads all the keys it needs from one section.
        /// </summary>
        private static IConfigurationSection GetHostingSection()
        {
            return NetCoreConfigUtils.GetConfigSection(FileSystemUtilities.GetEntryAssemblyFolder(), HostingSection);
        }
    }
}
