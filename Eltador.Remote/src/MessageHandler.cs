/*
 * Serves one incoming call by reading arguments from request and writing the result into response.
 */
namespace Eltador.Remote;

public delegate Task MessageHandler(RemoteBinaryReader request, RemoteBinaryWriter response,
    CancellationToken cancellationToken);
