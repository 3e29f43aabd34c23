namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    /// <summary>
    /// Derives straight from System.Exception, so catching IxverioCommunicationException does not catch
    /// it.
    /// </summary>
    public class JWSTokenException : System.Exception
    {
        public JWSTokenException(string message) : base(message) { }
        public JWSTokenException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
