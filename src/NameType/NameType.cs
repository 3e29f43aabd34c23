using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// The names of the certificate.
    /// </summary>
    public enum NameType
    {
        /// <summary>
        /// The subject distinguished name of the certificate.
        /// </summary>
        SubjectDistinguishedName = 0,
        /// <summary>
        /// The thumbprint.
        /// </summary>
        Thumbprint = 1 
    }
}
