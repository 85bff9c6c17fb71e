/*
 * Two-member enum with implicit values Log = 0 and CrashDump = 1.
 */
namespace Eltador.Feedback
{
    public enum LogFileCategory
    {
        Log,
        CrashDump
    }
}
