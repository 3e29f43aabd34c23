/*
 * Tests the communications helpers: key storage that protects a string for one application and
 * purpose, hashing of API keys, stream id rules, the pub/sub transport choice read from an
 * IXVERIO.config in the working directory, and small helpers for exceptions, Windows versions,
 * loggers and file paths. Storage folders and config files created here are removed in finally
 * blocks.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Brimerel.IXVERIO.Communications.Helpers;
using Brimerel.IXVERIO.Communications.Helpers.Exceptions;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Microsoft.Extensions.Logging;
using Xunit;
using Utilities = Brimerel.IXVERIO.Communications.Helpers.Utilities;

namespace Brimerel.IXVERIO.Tests
{
    public class CommunicationsHelpersTests
    {
        [Fact]
        public void KeyStorageDecryptsOnlyForItsPurpose()
        {
            var app = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                var storage = Utilities.CreateKeyStorage(app, "Purpose");
                var protectedKey = storage.ProtectString("secret");

                Assert.NotEqual("secret", protectedKey);
                Assert.Equal("secret", Utilities.CreateKeyStorage(app, "Purpose").DecryptString(protectedKey));
                // A storage created for another purpose cannot decrypt the value and throws a
                // CryptographicException, even in the same application folder.
                Assert.ThrowsAny<CryptographicException>(() => Utilities.CreateKeyStorage(app, "Other").DecryptString(protectedKey));
            }
            finally
            {
                Directory.Delete(Utilities.GetStorageFolderPath(app), true);
            }
        }

        [Fact]
        public void HashedKeysVerifyOnlyTheirKey()
        {
            var hash = Utilities.HashString("api-key");

            // Hashing the same key twice gives different strings, so a hash can only be checked
            // with VerifyHashedPassword, never by comparing two hashes.
            Assert.NotEqual(hash, Utilities.HashString("api-key"));
            Assert.True(Utilities.VerifyHashedPassword(hash, "api-key"));
            Assert.False(Utilities.VerifyHashedPassword(hash, "api-kez"));
        }

        [Theory]
        [InlineData("ab")]
        [InlineData("plant.line-A1/unit_2")]
        public void StreamIdsAreAccepted(string streamId)
        {
            Assert.True(Utilities.VerifyStreamId(streamId));
        }

        /// <summary>
        /// Refused ids throw rather than return false: a single character, a leading digit and a
        /// trailing dot are each rejected.
        /// </summary>
        [Theory]
        [InlineData("a")]
        [InlineData("1plant")]
        [InlineData("plant.")]
        public void StreamIdsAreRefused(string streamId)
        {
            Assert.Throws<IxverioCommunicationException>(() => Utilities.VerifyStreamId(streamId));
        }

        [Fact]
        public void TransportTechComesFromTheConfigFileOrDefaults()
        {
            var file = Path.Combine(Directory.GetCurrentDirectory(), "IXVERIO.config");
            try
            {
                File.WriteAllText(file, InfrastructureCoreTests.IxverioConfig);
                // Refresh is called after each write so the helper reads the file as it now
                // stands.
                CommunicationsConfig.Refresh();
                Assert.Equal(TransportTech.None, CommunicationsConfig.GetPubSubTransportTechnologySelected());

                File.WriteAllText(file, InfrastructureCoreTests.IxverioConfig.Replace("<value>None", "<value>Carrier"));
                CommunicationsConfig.Refresh();
                // An unknown transport name in the file throws a plain Exception instead of
                // falling back to a default.
                Assert.Throws<Exception>(() => CommunicationsConfig.GetPubSubTransportTechnologySelected());
            }
            finally
            {
                File.Delete(file);
            }

            // With the file deleted, the selection falls back to SignalR.
            CommunicationsConfig.Refresh();
            Assert.Equal(TransportTech.SignalR, CommunicationsConfig.GetPubSubTransportTechnologySelected());
        }

        [Fact]
        public void SmallHelpersFindCausesVersionsLoggersAndFiles()
        {
            var chain = new Exception("outer", new Exception("middle", new Exception("inner")));
            Assert.Equal("inner", Utilities.RetrieveInnerMostException(chain).Message);
            Assert.True(Utilities.RunningOnWindows7OrOlder(new OperatingSystem(PlatformID.Win32NT, new Version(6, 1))));
            Assert.False(Utilities.RunningOnWindows7OrOlder(new OperatingSystem(PlatformID.Win32NT, new Version(6, 2))));
            // Without an argument the check uses the current system, which here is not Windows 7
            // or older.
            Assert.False(Utilities.RunningOnWindows7OrOlder());

            var line = "scoped " + Guid.NewGuid();
            // Each logger writes to its own log file, named after the type or after
            // LogFileInstanceName, which ReadLog then searches for the line.
            Utilities.GetScopedLogger<CommunicationsHelpersTests>(FilterLevels.Information).LogInformation(line);
            Assert.Contains(line, LoggingTests.ReadLog(nameof(CommunicationsHelpersTests)));
            Utilities.SerilogLogger.Information(line);
            Assert.Contains(line, LoggingTests.ReadLog(Utilities.LogFileInstanceName));

            Assert.Equal(Path.Combine(FileSystemUtilities.GetEntryAssemblyFolder(), "ResourceFiles", "BlackListedAPIKeys.json"), Constants.BlacklistedAPIKeyFile);
        }
    }
}
