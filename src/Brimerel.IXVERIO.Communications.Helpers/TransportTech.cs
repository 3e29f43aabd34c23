namespace Brimerel.IXVERIO.Communications.Helpers
{
    /// <summary>
    /// Enumeration for Transport Technologies supported for communication
    /// </summary>
    public enum TransportTech
    {
        /// <summary>
        /// no transport technology selected
        /// </summary>
        None = 0,

        /// <summary>
        /// the signalr technology
        /// </summary>
        SignalR = 1
    }
}
