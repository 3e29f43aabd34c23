namespace Brimerel.IXVERIO.Infrastructure.Core
{
    /// <summary>
    /// Values rise with severity from Trace to Fatal; All sits above Fatal as the highest value.
    /// Information, Warning and Critical are the same levels as Info, Warn and Fatal.
    /// </summary>
    public enum FilterLevels
    {
        Trace = -1,
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4,
        All = 5,
        Information = Info,
        Warning = Warn,
        Critical = Fatal
    }
}
