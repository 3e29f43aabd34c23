/*
 * Declares an invalid client key error that subclasses IxverioCommunicationException, so a catch
 * of the base also handles it.
 */
namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    public class IxverioInvalidClientKeyException : IxverioCommunicationException
    {
        public IxverioInvalidClientKeyException()
        {
        }

        public IxverioInvalidClientKeyException(string message)
        : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public IxverioInvalidClientKeyException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
