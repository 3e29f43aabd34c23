/*
 * Defines a base for exceptions that can write themselves to a logger as they are built. The
 * message constructors log only when a logger is passed. They hand off to LogException, which maps
 * the FilterLevels value to the matching ILogger extension and logs the exception object itself.
 */
using System;
using Microsoft.Extensions.Logging;
using static Microsoft.Extensions.Logging.LoggerExtensions;

namespace Brimerel.IXVERIO.Infrastructure.Core.BaseClasses
{
    [Serializable]
    public abstract class DataAcquisitionExceptionBase : Exception
    {
        protected DataAcquisitionExceptionBase()
        {
        }

        /// <summary>
        /// Logging runs inside this base constructor, before any derived constructor body. The
        /// logged exception therefore carries only the message, inner exception and state set so
        /// far.
        /// </summary>
        protected DataAcquisitionExceptionBase(Exception ex,
                                               String message,
                                               FilterLevels level = FilterLevels.Error,
                                               ILogger log = null)
            : base(message, ex)
        {
            if (log != null)
            {
                LogException(log, level, message);
            }
        }

        protected DataAcquisitionExceptionBase(String message,
                                               FilterLevels level = FilterLevels.Error,
                                               ILogger log = null)
        {
            if (log != null)
            {
                LogException(log, level, message);
            }
        }

        private void LogException(ILogger log,
                                  FilterLevels level,
                                  String message)
        {
            // Trace and All have no case here, so a logger passed with either level records
            // nothing.
            switch (level)
            {
                case FilterLevels.Error:
                    log.LogError(this, message);
                    break;
                case FilterLevels.Fatal:
                    log.LogCritical(this, message);
                    break;
                case FilterLevels.Info:
                    log.LogInformation(this, message);
                    break;
                case FilterLevels.Warn:
                    log.LogWarning(this, message);
                    break;
                case FilterLevels.Debug:
                    log.LogDebug(this, message);
                    break;
            }
        }
    }
}
