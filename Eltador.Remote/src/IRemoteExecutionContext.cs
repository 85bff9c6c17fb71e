namespace Eltador.Remote;

/// <summary>
/// The execution context of a remote call that is being handled on the other side. It is only
/// passed back and forth as a reference, so it has no members.
/// </summary>
public interface IRemoteExecutionContext
{
}
