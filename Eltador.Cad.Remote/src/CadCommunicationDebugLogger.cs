/*
 * Wraps a CommunicationDebugLogger so logged method ids appear by name: BaseMethodIds first, then
 * MethodIds.
 */
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class CadCommunicationDebugLogger {

    private readonly CommunicationDebugLogger _internalLogger;

    public CadCommunicationDebugLogger(ILogger logger) {
        _internalLogger = new CommunicationDebugLogger(logger, ResolveMethodName);
    }

    public void ConnectTo(ICommunicator communicator) {
        _internalLogger.ConnectTo(communicator);
    }

    /// <summary>
    /// Unknown ids fall back to methodId.ToString(), so every message still logs.
    /// </summary>
    private static string ResolveMethodName(MethodId methodId) {
        if (BaseMethodIds.TryGetMethodName(methodId, out string name))
            return name;
        if (MethodIds.TryGetMethodName(methodId, out name))
            return name;
        return methodId.ToString();
    }

}
