namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    /// <summary>
    /// Common base of the Ixverio communication errors; JWSTokenException is not one of them.
    /// </summary>
    public class IxverioCommunicationException : System.Exception
    {
        public IxverioCommunicationException()
        {
        }

        public IxverioCommunicationException(string message)
        : base(message)
        {
        }

        public IxverioCommunicationException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
