/*
 * An IdentityServer secret parser that takes the client id and secret from a form-encoded request
 * body and tags them with the communication request type, so the matching validator can recognise
 * them. A request that is not a form, has a blank id, or goes over the configured length limits
 * yields null, meaning this parser found no secret.
 */
namespace Brimerel.IXVERIO.Authentication.KeyVerification
{
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.IXVERIO.Communications.Helpers;
    using IdentityModel;
    using IdentityServer4.Configuration;
    using IdentityServer4.Models;
    using IdentityServer4.Validation;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// Reads client_id and client_secret from a form POST body.
    /// </summary>
    public class IXVERIOSecretParser : ISecretParser
    {
        private readonly IdentityServerOptions _options;

        public IXVERIOSecretParser(IdentityServerOptions options)
        {
            this._options = options;
        }

        public string AuthenticationMethod => OidcConstants.EndpointAuthenticationMethods.PostBody;

        public async Task<ParsedSecret> ParseAsync(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                return null;
            }

            var body = await context.Request.ReadFormAsync();
            var id = body[OidcConstants.TokenRequest.ClientId].FirstOrDefault();
            var secret = body[OidcConstants.TokenRequest.ClientSecret].FirstOrDefault();

            // The limits come from the IdentityServer options: with a ClientId limit of 200, a
            // 201-character id is refused. A missing secret counts as length 0 and passes this
            // check.
            if (string.IsNullOrWhiteSpace(id) || id.Length > this._options.InputLengthRestrictions.ClientId ||
                (secret?.Length ?? 0) > this._options.InputLengthRestrictions.ClientSecret)
            {
                return null;
            }

            return new ParsedSecret
            {
                Id = id,
                Credential = secret,
                Type = Constants.CommunicationRequestType
            };
        }
    }
}
