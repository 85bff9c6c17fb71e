/*
 * Three-member enum with implicit values DontSend = 0, SendPlain = 1 and SendZipped = 2.
 */
namespace Eltador.Feedback
{
    public enum LogFileAction
    {
        DontSend,
        SendPlain,
        SendZipped
    }
}
