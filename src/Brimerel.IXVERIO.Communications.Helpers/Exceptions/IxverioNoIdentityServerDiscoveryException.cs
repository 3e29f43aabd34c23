/*
 * Declares an identity server discovery error that subclasses IxverioCommunicationException, so
 * catches of the base also receive it.
 */
namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    public class IxverioNoIdentityServerDiscoveryException : IxverioCommunicationException
    {
        public IxverioNoIdentityServerDiscoveryException()
        {
        }

        public IxverioNoIdentityServerDiscoveryException(string message)
        : base(message)
        {
        }

        /// <summary>
        /// Wraps the causing exception as InnerException, so its details stay available.
        /// </summary>
        public IxverioNoIdentityServerDiscoveryException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
