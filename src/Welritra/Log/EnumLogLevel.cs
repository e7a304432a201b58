namespace Welritra.Log
{
    /// <summary>
    /// Logger thresholds as TraceLog names them; the numbers are LogLevel's. ERROR_LOG and STAT
    /// are the thresholds of the .error and .stat files, which take Error and Debug lines.
    /// </summary>
    public enum EnumLogLevel
    {
        TRACEDETAIL = LogLevel.TraceDetail,
        TRACE = LogLevel.Trace,
        DEBUG = LogLevel.Debug,
        ERROR = LogLevel.Error,
        FATAL = LogLevel.Fatal,
        NONE = LogLevel.None,
        ERROR_LOG = LogLevel.Error,
        STAT = LogLevel.Debug,
    }
}
