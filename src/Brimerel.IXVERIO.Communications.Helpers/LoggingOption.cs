using Brimerel.IXVERIO.Infrastructure.Core;

namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Logging Options
    /// </summary>
    public class LoggingOption
    {
        /// <summary>
        /// filter level
        /// </summary>
        public FilterLevels FilterLevel { get; set; }
    }
}
