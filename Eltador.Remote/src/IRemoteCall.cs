/*
 * One outgoing call: write arguments into Request, then await CallAsync for the reply reader.
 */
namespace Eltador.Remote;

public interface IRemoteCall : IDisposable
{
    RemoteBinaryWriter Request { get; }

    Task<RemoteBinaryReader> CallAsync();
}
