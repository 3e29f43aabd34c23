namespace Brimerel.IXVERIO.Infrastructure.Core
{
    /// <summary>
    /// Values rise with severity from Debug to Fatal; All sits above Fatal as the highest value.
    /// </summary>
    public enum FilterLevels
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4,
        All = 5
    }
}
