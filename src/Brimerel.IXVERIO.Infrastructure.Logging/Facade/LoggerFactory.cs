/*
 * Hands out process-wide loggers and caches them by name, so each name is configured once. The
 * single factory instance is created through Lazy<T>, whose default mode lets only one thread run
 * the constructor. The two rolling-file methods and the typed method share one dictionary and lock
 * on it. A later request for a cached name returns the first logger and ignores any new folder,
 * level or console flag. The typed method keys its entry by the type's short name and wraps the
 * cached Serilog logger in a fresh Microsoft.Extensions.Logging factory to produce an ILogger<T>.
 */
using Microsoft.Extensions.Logging;
using Brimerel.IXVERIO.Infrastructure.Logging.Implementation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Serilog.Extensions.Logging;
using Brimerel.IXVERIO.Infrastructure.Core;

namespace Brimerel.IXVERIO.Infrastructure.Logging.Facade
{
    /*Indicates a facade around the setting up of logs.
      If the log is already configured, return the instance rather than 
      re-configuring the logs.
     */
    public class LoggerFactory
    {
        public const string DefaultLogFolderName = "IxverioLogs";
        public const string DefaultLoggerName = "IXVERIO";
        /// <summary>
        /// Maps a logger name to its logger. All three creation methods use it, so a type name and
        /// an instance name that match share one entry.
        /// </summary>
        readonly ConcurrentDictionary<string, ILogger> loggerTracker;

        static readonly Lazy<LoggerFactory> LazyInstance = new Lazy<LoggerFactory>(() => new LoggerFactory());

        LoggerFactory()
        {
            loggerTracker = new ConcurrentDictionary<string, ILogger>();
        }

        public static LoggerFactory Instance => LazyInstance.Value;

        /// <summary>
        /// No level is passed here, so SerilogLogger reads it from the LogLevel app setting when
        /// the logger is first built.
        /// </summary>
        public ILogger CreateRollingFileLogger(string applicationLogFolderName, string instance = DefaultLoggerName)
        {
            // The check and the add are made under one lock, so one logger is built for a name.
            lock (loggerTracker)
            {
                if (loggerTracker.ContainsKey(instance))
                {
                    return loggerTracker[instance];
                }

                var logger = new SerilogLogger(applicationLogFolderName,
                    instance);

                loggerTracker.TryAdd(instance, logger);

                return logger;
            }
        }

        public ILogger CreateRollingFileLogger(string applicationLogFolderName, FilterLevels level, bool includeConsoleSink = false,string instance = DefaultLoggerName)
        {
            lock (loggerTracker)
            {
                if (loggerTracker.ContainsKey(instance))
                {
                    return loggerTracker[instance];
                }

                var logger = new SerilogLogger(applicationLogFolderName,
                    instance, level, includeConsoleSink);

                loggerTracker.TryAdd(instance, logger);

                return logger;
            }
        }

        public ILogger<T> CreateTypedLogger<T>(string applicationLogFolderName, FilterLevels level, bool includeConsoleSink = false)
        {
            // This is the name only, without the namespace, so two types with the same name in
            // different namespaces get the same logger.
            var loggerName = typeof(T).Name;
            SerilogLogger logger;
            
            lock (loggerTracker)
            {
                if (loggerTracker.ContainsKey(loggerName))
                {
                    logger = loggerTracker[loggerName] as SerilogLogger;
                }
                else
                {
                    logger = new SerilogLogger(applicationLogFolderName,
                        loggerName, level, includeConsoleSink);
                    loggerTracker.TryAdd(loggerName, logger);
                }
            }

            if (logger == null)
            {
                throw new Exception("Cannot create serilog logger!");
            }
            // The provider is given false for disposal, so disposing this new factory leaves the
            // cached Serilog logger open for later callers.
            var factory = new Microsoft.Extensions.Logging.LoggerFactory(
                new List<ILoggerProvider> {new SerilogLoggerProvider(logger.NativeLogger,false)});

            return factory.CreateLogger<T>();
        }
    }
}
