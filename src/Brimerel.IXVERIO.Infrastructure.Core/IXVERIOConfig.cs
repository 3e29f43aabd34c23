using System;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;

namespace Brimerel.IXVERIO.Infrastructure.Core
{
    /// <summary>
    /// Process-wide settings read from "IXVERIO.config", with client sections looked up under the "IXVERIO"
    /// root.
    /// </summary>
    public class IXVERIOConfig : ConfigUtil
    {
        private static Lazy<IXVERIOConfig> LazyInstance =
          new Lazy<IXVERIOConfig>(() => new IXVERIOConfig());

        private IXVERIOConfig() : base("IXVERIO.config", "IXVERIO")
        {
        }

        public static IXVERIOConfig Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Swaps in a new lazy holder so the next Instance access rereads the file; references
        /// already taken keep the old settings.
        /// </summary>
        public static void Refresh()
        {
            LazyInstance = new Lazy<IXVERIOConfig>(() => new IXVERIOConfig());
        }
    }
}
