using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Brimerel.IXVERIO.Communications.Helpers.Exceptions;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Brimerel.IXVERIO.Infrastructure.Logging.Facade;
using Brimerel.IXVERIO.Infrastructure.Logging.Implementation;
using LoggerFactory = Brimerel.IXVERIO.Infrastructure.Logging.Facade.LoggerFactory;
// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable UnusedMember.Global

namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Represents a utilities class for Communications
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// The log file instance name
        /// </summary>
        public const string LogFileInstanceName = "Communications";

        /// <summary>
        /// Gets the logger used for logging
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger Logger { get; } = LoggerFactory.Instance.CreateRollingFileLogger("IxverioLogs", LogFileInstanceName);

        /// <summary>
        /// gets the serilog logger for Serilog operations;
        /// </summary>
        public static Serilog.ILogger SerilogLogger => ((SerilogLogger)Logger).NativeLogger;

        /// <summary>
        /// Identity V3 format with a random per-hash salt. Hashes made with these options can only
        /// be checked with the same compatibility mode.
        /// </summary>
        private static readonly PasswordHasherOptions PasswordHashOptions =
            new PasswordHasherOptions { CompatibilityMode = PasswordHasherCompatibilityMode.IdentityV3, IterationCount = 10000 };

        private const string HashSeedString = "IXVERIOHashString";
        /// <summary>
        /// Only one match is possible because '^' anchors to the start of the input, but the
        /// pattern has no end anchor. A prefix can match while trailing text is left over, so
        /// VerifyStreamId compares the matched length with the whole string.
        /// </summary>
        private static readonly Regex TopicRegex = new Regex(@"(?<topic>^[a-zA-Z](?:_?[^\W_])*(?<subTopic>(?<separator>[\.\-_/])(?<subTopicText>[a-zA-Z](?:_?[^\W_])*))*)", RegexOptions.Compiled);

        /// <summary>
        /// Create a new KeyStorage for encryption and storage
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="protectorPurpose"></param>
        /// <returns></returns>
        public static KeyStorage CreateKeyStorage(
            String applicationName,
            String protectorPurpose)
        {
            // Each application gets its own "<name>-store" folder under the data folder. The key
            // ring persisted there is needed to decrypt later, so deleting it makes stored values
            // unreadable.
            var storageFolder = GetStorageFolderPath(applicationName);
            var dataProtectorProvider = DataProtectionProvider.Create(
                new DirectoryInfo(storageFolder),
                configuration =>
                {
                    // important to set the application name to allow
                    // multiple application to seamlessly work on the same machine
                    configuration.SetApplicationName(applicationName);
                });
            return new KeyStorage(dataProtectorProvider, protectorPurpose, storageFolder);
        }

        /// <summary>
        /// Get the storage path
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static String GetStorageFolderPath(string applicationName)
        {
            return Path.Combine(FileSystemUtilities.GetBrimerelDataFolderName(), $"{applicationName}-store");
        }

        /// <summary>
        /// generates a scoped logger
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="level"></param>
        /// <returns></returns>
        public static ILogger<T> GetScopedLogger<T>(FilterLevels level)
        {
            return LoggerFactory.Instance.CreateTypedLogger<T>("IxverioLogs", level, false);
        }

        /// <summary>
        /// Hash a string
        /// </summary>
        /// <param name="plainTextString"></param>
        /// <returns></returns>
        public static String HashString(String plainTextString)
        {
            // V3 hashing salts each call, so hashing the same input twice gives different strings.
            // Compare inputs through VerifyHashedPassword, never by string equality.
            var passwordHasher = new PasswordHasher<String>(Options.Create(PasswordHashOptions));
            return passwordHasher.HashPassword(HashSeedString, plainTextString);
        }

        /// <summary>
        /// A method to retrieve the inner most exception
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception RetrieveInnerMostException(Exception ex)
        {
            // Follows the InnerException chain recursively and returns the last link. An exception
            // with no inner exception returns itself.
            return ex.InnerException != null ? RetrieveInnerMostException(ex.InnerException) : ex;
        }

        /// <summary>
        /// Determine whether the runtime environment is Windows 7 or Windows Server 2008 and below
        /// </summary>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public static Boolean RunningOnWindows7OrOlder(OperatingSystem versionInfo = null)
        {
            // A null argument means "the current machine"; callers can pass a specific
            // OperatingSystem to test other versions.
            if (versionInfo == null)
            {
                versionInfo = Environment.OSVersion;
            }

            var version = versionInfo.Version;
            // Major and minor are joined and parsed with the invariant culture so the '.' parses
            // under cultures that use ',' as the decimal separator. For example, 6.1 returns true
            // and 6.2 returns false. Non-NT platforms always return false.
            return versionInfo.Platform == PlatformID.Win32NT && Double.Parse($"{version.Major}.{version.Minor}", CultureInfo.InvariantCulture) <= 6.1;
        }

        /// <summary>
        /// Verifies whether a streamId is valid or not
        /// </summary>
        /// <returns></returns>
        public static Boolean VerifyStreamId(string streamId)
        {
            // Following conditions need to be met to be valid permission string
            // a. char count must be between minLength to MaxLength
            // b. a valid topic must not start with special character such as- \. _ /
            // c. valid topic permits only permitted special character such as- \. _ /
            // d. Valid topic cannot end with special character - \. _ /
            if (String.IsNullOrWhiteSpace(streamId) || streamId.Length < 2 || streamId.Length > 128)
            {
                throw new IxverioCommunicationException("streamId length must be between 2 to 128");
            }
            if (!TopicRegex.IsMatch(streamId))
            {
                throw new IxverioCommunicationException("The streamId  must consist of alphanumeric characters, '-', '_' or '.', and " +
                                                    "must start and end with an alphanumeric character");
            }
            // With a single match, the sum below is match.Length + 1 - 1, which is the match
            // length itself. For example, "a.b-" matches only "a.b", giving 3, which differs from
            // 4, so it is rejected. For "a.b" the match is 3 long, which equals 3, so it is
            // accepted.
            var matches = TopicRegex.Matches(streamId);
            var totalMatchedLength = 0;
            foreach (Match match in matches)
            {
                if (!match.Success)
                {
                    throw new IxverioCommunicationException("The streamId  must consist of alphanumeric characters, '-', '_' or '.', and " +
                                                        "must start and end with an alphanumeric character");
                }

                totalMatchedLength += match.Length + 1; // 1 for separator
            }
            totalMatchedLength -= 1;
            if (totalMatchedLength != streamId.Length)
            {
                throw new IxverioCommunicationException("The streamId  must consist of alphanumeric characters, '-', '_' or '.', and " +
                                                    "must start and end with an alphanumeric character");

            }

            return true;
        }

        /// <summary>
        /// Verifies a given string to a hashed password
        /// </summary>
        /// <param name="hashedPassword"></param>
        /// <param name="stringToCompare"></param>
        /// <returns></returns>
        public static Boolean VerifyHashedPassword(String hashedPassword, String stringToCompare)
        {
            var passwordHasher = new PasswordHasher<String>(Options.Create(PasswordHashOptions));
            // Only Success counts. SuccessRehashNeeded and Failed both return false.
            return passwordHasher.VerifyHashedPassword(HashSeedString, hashedPassword, stringToCompare) ==
                   PasswordVerificationResult.Success;
        }
    }
}
