/*
 * Tests check the logging facade by writing through loggers and reading the day's rolling log file
 * back with ReadLog, then asserting on its text. Each instance name gets a fresh GUID suffix, so
 * each assertion reads a file that no earlier run wrote. The class is in the "appsettings.json"
 * xUnit collection, so it never runs in parallel with other tests in that collection. This matters
 * because ProgramLoggerFollowsLoggingOption rewrites and deletes that settings file.
 */
using System;
using System.IO;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Logging.Facade;
using Brimerel.IXVERIO.Infrastructure.Logging.Implementation;
using Microsoft.Extensions.Logging;
using Serilog.Events;
using Xunit;
using LoggerFactory = Brimerel.IXVERIO.Infrastructure.Logging.Facade.LoggerFactory;

namespace Brimerel.IXVERIO.Tests
{
    [Collection("appsettings.json")]
    public class LoggingTests
    {
        // The day's rolling log file of an instance, read while its writer keeps it open.
        internal static string ReadLog(string instance)
        {
            var file = Path.Combine(LogUtilities.GetLogFolderPath(LoggerFactory.DefaultLogFolderName), $"{instance}_{DateTime.Now:yyyyMMdd}.txt");
            // FileShare.ReadWrite lets this read open a file that the logger still holds open for
            // writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void RollingFileLoggersAreCachedByNameAndFilterByLevel()
        {
            var instance = "Test" + Guid.NewGuid().ToString("N");
            var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName, FilterLevels.Warning, false, instance);

            // The second call passes no level but returns the cached instance, so the Warning
            // filter set by the first call still applies.
            Assert.Same(logger, LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName, instance));
            logger.LogInformation("dropped line");
            logger.LogWarning("kept line");
            var log = ReadLog(instance);
            // A written line puts a tab between the level name and the message.
            Assert.Contains("Warning\tkept line", log);
            Assert.DoesNotContain("dropped line", log);

            // A typed logger writes to a file named after the type, so the check reads the
            // LoggingTests file and looks for the GUID text.
            LoggerFactory.Instance.CreateTypedLogger<LoggingTests>(LoggerFactory.DefaultLogFolderName, FilterLevels.Debug).LogDebug("typed " + instance);
            Assert.Contains("typed " + instance, ReadLog(nameof(LoggingTests)));
        }

        [Fact]
        public void ProgramLoggerFollowsLoggingOption()
        {
            var settings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            var prefix = "Test" + Guid.NewGuid().ToString("N");
            // The output file takes its name from FilePrefix, not from the instance argument, so
            // the check later reads the file named after the prefix.
            File.WriteAllText(settings, $"{{\"LoggingOption\":{{\"Level\":\"Error\",\"FilePrefix\":\"{prefix}\"}}}}");
            var configured = LoggerConfigForNetCoreApps.BuildLogger("Unused", false);
            configured.LogError("configured error");
            configured.LogWarning("configured warning");

            // An unparsable level makes the logger drop Information and keep Warning, which is
            // what the later checks expect.
            File.WriteAllText(settings, "{\"LoggingOption\":{\"Level\":\"loud\"}}");
            var unparsable = "Test" + Guid.NewGuid().ToString("N");
            var warningLogger = LoggerConfigForNetCoreApps.BuildLogger(unparsable, false);
            warningLogger.LogInformation("unparsable info");
            warningLogger.LogWarning("unparsable warning");

            // With no settings file, the logger writes a notice saying the file is missing and
            // still passes Information.
            File.Delete(settings);
            var instance = "Test" + Guid.NewGuid().ToString("N");
            LoggerConfigForNetCoreApps.BuildLogger(instance, false).LogInformation("default info");

            var configuredLog = ReadLog(prefix);
            Assert.Contains("configured error", configuredLog);
            Assert.DoesNotContain("configured warning", configuredLog);
            var unparsableLog = ReadLog(unparsable);
            Assert.DoesNotContain("unparsable info", unparsableLog);
            Assert.Contains("unparsable warning", unparsableLog);
            var defaultLog = ReadLog(instance);
            Assert.Contains("There are no appsettings.json file", defaultLog);
            Assert.Contains("default info", defaultLog);
            // A name that is only whitespace is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => LoggerConfigForNetCoreApps.BuildLogger(" ", false));
        }

        [Theory]
        [InlineData(FilterLevels.Trace, LogEventLevel.Verbose)]
        [InlineData(FilterLevels.Debug, LogEventLevel.Debug)]
        [InlineData(FilterLevels.Information, LogEventLevel.Information)]
        [InlineData(FilterLevels.Warning, LogEventLevel.Warning)]
        [InlineData(FilterLevels.Error, LogEventLevel.Error)]
        [InlineData(FilterLevels.Critical, LogEventLevel.Fatal)]
        [InlineData(FilterLevels.All, LogEventLevel.Information)]
        public void FilterLevelsMapToSerilogLevels(FilterLevels level, LogEventLevel expected)
        {
            Assert.Equal(expected, LogUtilities.GetSerilogLevelSwitch(level).MinimumLevel);
        }

        [Fact]
        public void LogUtilitiesReadTheLevelAndEchoMessages()
        {
            var instance = "Test" + Guid.NewGuid().ToString("N");
            var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName, instance);
            var console = new StringWriter();
            var output = Console.Out;
            // The console is redirected so the echoed text can be captured, and the finally block
            // puts the original writer back even if logging throws.
            Console.SetOut(console);
            try
            {
                LogUtilities.LogAndWriteMessage(logger, "echoed message");
            }
            finally
            {
                Console.SetOut(output);
            }

            Assert.Equal(FilterLevels.Information, LogUtilities.GetConfiguredLevel());
            Assert.Contains("echoed message", console.ToString());
            Assert.Contains("Information\techoed message", ReadLog(instance));
        }

        [Fact]
        public void ProviderHandsOneLoggerToEveryCategory()
        {
            var logger = LoggerFactory.Instance.CreateRollingFileLogger(LoggerFactory.DefaultLogFolderName);
            var provider = new LoggerProvider(logger);

            // The provider ignores the category name and returns the one logger it was given.
            Assert.Same(logger, provider.CreateLogger("First"));
            Assert.Same(logger, provider.CreateLogger("Second"));
        }
    }
}
