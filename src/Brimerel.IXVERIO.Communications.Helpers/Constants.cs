using System.IO;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;

namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Holds the constants for Communications
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Location of API keys that should be blacklisted as a fallback method
        /// </summary>
        public static string BlacklistedAPIKeyFile =>
            Path.Combine(FileSystemUtilities.GetEntryAssemblyFolder(), "ResourceFiles", "BlackListedAPIKeys.json");

        /// <summary>
        /// hub stream subscribe method
        /// </summary>
        public const string HubStreamSubscribeMethod = "SubscribeByStream";

        /// <summary>
        /// hub publish stream method
        /// </summary>
        public const string HubPublishStreamMethod = "PublishByStream";

        /// <summary>
        /// publishing hub
        /// </summary>
        public const string PublishingHub = "PubSubHub";

        /// <summary>
        /// Key to header that Identifies session id
        /// </summary>
        public const string SessionIdKey = "SessionId";

        /// <summary>
        /// Communications Client id
        /// </summary>
        public const string CommunicationClientID = "IXVERIO Communication Client";

        /// <summary>
        /// Client description
        /// </summary>
        public const string CommunicationDescription = "IXVERIO Client request";

        /// <summary>
        /// Client request type
        /// </summary>
        public const string CommunicationRequestType = "IXVERIO Communication Password";
    }
}
