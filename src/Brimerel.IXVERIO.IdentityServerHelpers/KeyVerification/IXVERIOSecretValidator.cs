/*
 * Validates a parsed secret by checking the presented key against the stored hashes; success needs
 * both the parsed secret and at least one stored secret to carry the communication request type.
 */
namespace Brimerel.IXVERIO.Authentication.KeyVerification
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.IXVERIO.Communications.Helpers;
    using IdentityServer4.Models;
    using IdentityServer4.Validation;

    /// <summary>
    /// Verifies the parsed key against the hashed secrets of the communication type.
    /// </summary>
    public class IXVERIOSecretValidator : ISecretValidator
    {
        public Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret)
        {
            var credential = parsedSecret.Credential as string;
            // One matching secret is enough; a credential that is null or not a string fails
            // before any hash is checked.
            var success = parsedSecret.Type == Constants.CommunicationRequestType && credential != null &&
                secrets.Any(secret => secret.Type == Constants.CommunicationRequestType &&
                    Utilities.VerifyHashedPassword(secret.Value, credential));

            return Task.FromResult(new SecretValidationResult { Success = success });
        }
    }
}
