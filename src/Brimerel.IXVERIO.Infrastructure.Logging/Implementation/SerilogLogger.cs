using System;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Sinks.SystemConsole.Themes;
using Brimerel.IXVERIO.Infrastructure.Core;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Brimerel.IXVERIO.Infrastructure.Logging.Implementation
{
    /// <summary>
    /// Enforce the Rolling file property and Default LogSink
    /// </summary>
    public class SerilogLogger : ILogger
    {
        /// <summary>
        /// 204800 bytes is 200 KB.
        /// </summary>
        private const int FileSizeLimit = 204800;
        private readonly Serilog.ILogger logger;
        
        private readonly ILogger _frameworkLogger;

        public SerilogLogger(string applicationLogFolderName, string instance)
        {
            // The level comes from the LogLevel app setting, and no console sink is added.
            logger = CreateFileLogger(applicationLogFolderName, instance);

            //bridge the Serilog with Microsoft framework logger
            var provider = new SerilogLoggerProvider(logger, false);

            _frameworkLogger = provider.CreateLogger(instance);
        }

        public SerilogLogger(string applicationLogFolderName, string instance, FilterLevels level,bool includeConsoleSink=false)
        {
            logger = CreateFileLogger(applicationLogFolderName, instance, level, includeConsoleSink);

            //bridge the Serilog with Microsoft framework logger
            var provider = new SerilogLoggerProvider(logger, false);

            _frameworkLogger = provider.CreateLogger(instance);
        }

        public Serilog.ILogger NativeLogger => logger;
        /// <summary>
        /// Flushes and closes this instance's sinks, leaving the global Serilog.Log logger alone.
        /// </summary>
        public void Dispose()
        {
            //To prevent any memory leak, would better to call following code during the Application offline event handler 
            (logger as IDisposable)?.Dispose();
        }

        private static Serilog.ILogger CreateFileLogger(string logFolder, string instance)
        {
            var configuredLevel = LogUtilities.GetConfiguredLevel();
            return CreateFileLogger(logFolder, instance, configuredLevel);
        }

        private static Serilog.ILogger CreateFileLogger(string logFolder, string instance, FilterLevels level, bool includeConsoleSink = false)
        {
            var levelSwitch = LogUtilities.GetSerilogLevelSwitch(level);

            var outputTemplate =
                "{Timestamp:yyyy-MM-dd HH:mm:ss}\t{ProcessName}:{ProcessId}:{ThreadId}\t{Level}\t{Message}{NewLine}{Exception}";

            // The sink replaces {Date} with the
            // day, so "Api" writes to Api_20240115.txt, giving one file per day.
            var logFilePath = System.IO.Path.Combine(LogUtilities.GetLogFolderPath(logFolder), instance + "_{Date}.txt");

            var loggerConfiguration = new LoggerConfiguration()
                 .MinimumLevel.ControlledBy(levelSwitch)
                 .Enrich.WithThreadId()
                 .Enrich.WithProcessName()
                 .Enrich.WithProcessId()
                 .WriteTo.RollingFile(logFilePath, outputTemplate: outputTemplate, shared: true,
                     flushToDiskInterval: TimeSpan.Zero); //not allow to turn off rolling behavior anymore

            if (includeConsoleSink)
            {
                // The console sink uses the same template, so console lines match file lines.
                loggerConfiguration.WriteTo.Console(outputTemplate: outputTemplate, theme: SystemConsoleTheme.Literate);
            }

            return loggerConfiguration.CreateLogger();
        }

        #region Microsoft framework logger bridge

        /// <summary>
        /// All framework calls go to the bridged logger, which applies the level switch through
        /// Serilog.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            _frameworkLogger.Log(logLevel, eventId, state, exception, formatter);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return _frameworkLogger.IsEnabled(logLevel);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return _frameworkLogger.BeginScope(state);
        }

        #endregion
    }
}
