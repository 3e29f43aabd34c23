using System;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Brimerel.IXVERIO.Infrastructure.Core;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;

namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Holds the configuration for Communications
    /// </summary>
    public class CommunicationsConfig
    {
        private const int DefaultRequestTimeout = 25;
        private const string CommunicationsSection = "Communications";
        private const string PubSubSection = "Communications/PubSub";

        /// <summary>
        /// Get the transport technology selected for PubSub
        /// </summary>
        /// <returns></returns>
        public static TransportTech GetPubSubTransportTechnologySelected()
        {
            // PubSub falls back to SignalR when nothing is configured.
            return GetTransportTechnologySelected(PubSubSection, TransportTech.SignalR);
        }

        /// <summary>
        /// method to get the transport technology selected for a given section
        /// </summary>
        /// <param name="section"></param>
        /// <param name="defaultTech"></param>
        /// <returns></returns>
        private static TransportTech GetTransportTechnologySelected(string section, TransportTech defaultTech)
        {
            try
            {
                // If the section or the TransportTech key is absent, defaultTech is returned. The
                // cast assumes IXVERIOConfig.Instance is a ConfigUtil and throws otherwise.
                return ((ConfigUtil)IXVERIOConfig.Instance).GetClientSettingsValue(section, "TransportTech", defaultTech);
            }
            catch (Exception e)
            {
                // Logs the error with the class and method name, then rethrows with "throw;" so
                // the caller still sees the original stack trace.
                Utilities.Logger.LogError(e,$"{nameof(CommunicationsConfig)}:{MethodInfo.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Refresh the manager
        /// </summary>
        public static void Refresh()
        {
            // Reloads the shared configuration, so later lookups pick up changed transport
            // settings.
            IXVERIOConfig.Refresh();
        }
    }
}
