/*
 * Records the managed thread id at construction and treats it as the CAD thread, so an instance
 * must be created on that thread; VerifyAccess throws InvalidOperationException from any other
 * thread.
 */
namespace Eltador.Sollavex.Plugin.Dispatching;

public class CadThreadAccessVerifier : ICadThreadAccessVerifier
{
    private static string AccessErrorMessage =>
        "Calls to the CAD must be made from the CAD thread. Use ISollavexCadDispatcher to invoke calls.";

    private readonly int _cadThreadId;

    public CadThreadAccessVerifier()
    {
        _cadThreadId = Environment.CurrentManagedThreadId;
    }

    public void VerifyAccess()
    {
        if (Environment.CurrentManagedThreadId != _cadThreadId)
        {
            throw new InvalidOperationException(AccessErrorMessage);
        }
    }
}
