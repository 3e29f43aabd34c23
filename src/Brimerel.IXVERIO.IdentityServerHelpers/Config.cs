namespace Brimerel.IXVERIO.IdentityServerHelpers
{
    using System.Collections.Generic;
    using Brimerel.IXVERIO.Communications.Helpers;
    using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
    using Utilities = Brimerel.IXVERIO.Communications.Helpers.Utilities;
    using IdentityServer4.Models;

    /// <summary>
    /// The identity server's in-memory resources and clients.
    /// </summary>
    public static class Config
    {
        private const string IdentityServerSection = "IdentityServer";
        private const string ApiKeyProperty = "ApiKey";

        public static IEnumerable<ApiResource> GetApiResources()
        {
            return new List<ApiResource> { new ApiResource(Constants.PublishingHub) };
        }

        /// <summary>
        /// The communication client's secret is the hash of the configured API key; without a key
        /// the client has no secret and every token request is refused.
        /// </summary>
        public static IEnumerable<Client> GetClients()
        {
            var client = new Client
            {
                ClientId = Constants.CommunicationClientID,
                AllowedGrantTypes = GrantTypes.ClientCredentials,
                AllowedScopes = { Constants.PublishingHub }
            };

            var apiKey = NetCoreConfigUtils.GetConfigSection(FileSystemUtilities.GetEntryAssemblyFolder(), IdentityServerSection)?[ApiKeyProperty];
            if (!string.IsNullOrEmpty(apiKey))
            {
                client.ClientSecrets.Add(new Secret(Utilities.HashString(apiKey))
                {
                    Description = Constants.CommunicationDescription,
                    Type = Constants.CommunicationRequestType
                });
            }

            return new List<Client> { client };
        }
    }
}
