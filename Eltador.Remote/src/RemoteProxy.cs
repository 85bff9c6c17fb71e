/*
 * Base for proxies that stand in for objects living on the other peer. Each proxy holds a
 * descriptor with its context and remote object id, plus an optional allocation handle. The handle
 * is released once, either by DisposeAsync or, if that never ran, by the finalizer.
 */
namespace Eltador.Remote;

public readonly struct RemoteObjectDescriptor
{
    public IRemoteContext Context { get; init; }
    public ObjectId ObjectId { get; init; }
}

public abstract class RemoteProxy<T> : IRemoteProxy
    where T : class
{
    internal RemoteObjectDescriptor Descriptor { get; set; }
    internal AllocationHandle? Allocation { get; set; }
    protected internal ILogger? Logger { get; set; }

    ObjectId IRemoteProxy.ObjectId => Descriptor.ObjectId;

    /// <summary>
    /// Runs only while Allocation is still set, and it uses the synchronous release because a
    /// finalizer cannot await.
    /// </summary>
    ~RemoteProxy()
    {
        if (Allocation is {} allocation)
            Descriptor.Context.ReleaseRemoteObject(allocation);
    }

    protected IRemoteCall InitializeMethodCall(MethodId methodId, CancellationToken cancellationToken = default)
    {
        var call = Descriptor.Context.InitializeMethodCall(methodId, cancellationToken);
        // The object id goes in first, ahead of any arguments the derived proxy writes.
        call.Request.Write(Descriptor.ObjectId);
        call.Request.KeepAlive(this);
        return call;
    }

    public async ValueTask DisposeAsync()
    {
        if (Allocation is {} allocation)
        {
            await Descriptor.Context.ReleaseRemoteObjectAsync(allocation);
            // Clearing the handle makes a repeated dispose a no-op, and suppressing finalization
            // prevents a second release.
            Allocation = null;
            GC.SuppressFinalize(this);
        }
    }
}
