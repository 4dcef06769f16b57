namespace GalsaNia.BW.Game.Core.Utils
{
    /// <summary>
    /// How important a log message is. Release mode drops Debug and Log.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Log,
        Warning,
        Error
    }
}
