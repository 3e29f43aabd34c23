namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    /// <summary>
    /// Any catch clause for this type must come before one for IxverioCommunicationException.
    /// </summary>
    public class IxverioCertificateException : IxverioCommunicationException
    {
        public IxverioCertificateException()
        {
        }

        public IxverioCertificateException(string message)
        : base(message)
        {
        }

        public IxverioCertificateException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
