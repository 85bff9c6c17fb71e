/*
 * Gives proxies and handlers access to a remote session. Through it they start method calls, map
 * objects to ids, fetch objects and arrays by id, and count references through allocation handles
 * that the add-ref methods return and the release methods take back.
 */
namespace Eltador.Remote;

public interface IRemoteContext
{
    IExceptionSerializer ExceptionSerializer { get; }

    /// <summary>
    /// The returned call is disposable, so callers are expected to dispose it once the reply has
    /// been read.
    /// </summary>
    IRemoteCall InitializeMethodCall(MethodId methodId, CancellationToken cancellationToken = default);

    ObjectId GetObjectId<T>(T obj)
        where T : class;

    bool TryGetObject<T>(ObjectId objectId, out T? obj)
        where T : class;

    T GetLocalObject<T>(ObjectId objectId)
        where T : class;

    Task<T> GetObjectAsync<T>(ObjectId objectId)
        where T : class;

    Task<T[]> GetArrayAsync<T>(ObjectId objectId)
        where T : struct;

    (T[] Array, Task CompletionTask) GetArrayInBackground<T>(ObjectId objectId, int length)
        where T : struct;

    AllocationHandle AddRefLocalObject<T>(ObjectId objectId, out T? obj)
        where T : class;

    Task<AllocationHandle> AddRefRemoteObjectAsync(ObjectId objectId);

    /// <summary>
    /// Local and remote releases are separate methods, so each handle goes back through the one
    /// matching its add-ref.
    /// </summary>
    void ReleaseLocalObject(AllocationHandle allocation);

    void ReleaseRemoteObject(AllocationHandle allocation);

    Task ReleaseRemoteObjectAsync(AllocationHandle allocation);

    void RegisterRemoteObject(object obj, ObjectId objectId, AllocationHandle allocation, Task completionTask);

    void RegisterUninitialization(Action uninitialization);
}
