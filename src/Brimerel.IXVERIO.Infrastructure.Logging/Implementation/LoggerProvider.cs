/*
 * Adapts one existing logger into an ILoggerProvider that returns that same logger for every
 * category name.
 */
using Microsoft.Extensions.Logging;

namespace Brimerel.IXVERIO.Infrastructure.Logging.Implementation
{
    public class LoggerProvider : ILoggerProvider
    {
        private ILogger _logger;
        
        public LoggerProvider(ILogger logger)
        {
            _logger = logger;
        }
        
        public void Dispose()
        {
            // After disposal, CreateLogger returns null.
            _logger = null;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return _logger;
        }
    }
}
