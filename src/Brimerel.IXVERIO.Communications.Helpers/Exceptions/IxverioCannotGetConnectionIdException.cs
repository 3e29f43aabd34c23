namespace Brimerel.IXVERIO.Communications.Helpers.Exceptions
{
    /// <summary>
    /// Subclasses IxverioCommunicationException, so a catch of the base type also handles this failure.
    /// </summary>
    public class IxverioCannotGetConnectionIdException : IxverioCommunicationException
    {
        public IxverioCannotGetConnectionIdException()
        {
        }

        public IxverioCannotGetConnectionIdException(string message)
        : base(message)
        {
        }

        public IxverioCannotGetConnectionIdException(string message, System.Exception inner)
        : base(message, inner)
        {
        }
    }
}
