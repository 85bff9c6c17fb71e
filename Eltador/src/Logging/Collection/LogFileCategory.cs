namespace Eltador.Logging.Collection
{
    /// <summary>
    /// Log is value zero, so it is the default when unset.
    /// </summary>
    public enum LogFileCategory
    {
        Log, // e.g. log files
        CrashDump, // e.g. minidumps
    }
}
