namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    /// <summary>
    /// Subclasses IxverioCommunicationException, so a catch of the base also receives publish/subscribe
    /// connection failures.
    /// </summary>
    public class IxverioPubSubConnectionException : IxverioCommunicationException
    {
        public IxverioPubSubConnectionException()
        {
        }

        public IxverioPubSubConnectionException(string message)
        : base(message)
        {
        }

        public IxverioPubSubConnectionException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
