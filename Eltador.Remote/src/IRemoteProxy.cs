/*
 * Exposes the object id that a proxy stands for on the remote side.
 */
namespace Eltador.Remote;

public interface IRemoteProxy
{
    ObjectId ObjectId { get; }
}
