/*
 * Runs one side of a remote-object connection. It gives ids to local objects, caches proxies and
 * arrays for remote ids, sends outgoing calls and dispatches incoming messages from the
 * communicator. An outgoing call starts in InitializeMethodCall, which registers a RemoteCall and
 * writes its header. CallAsync sends it and waits until OnMessageReceived routes the matching
 * Response or Exception back to it by call id. Incoming requests run as background tasks through
 * RunSafely, and HandleRequestAsync answers each one with a response or an exception message. Weak
 * references, ConditionalWeakTable wrappers and allocation handles decide how long objects stay
 * alive on each side.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;

namespace Eltador.Remote;

/// <summary>
/// Subscribes to the communicator in the constructor and unsubscribes in Dispose, so messages are
/// only dispatched between those two points.
/// </summary>
public class RemoteContext : Disposable, IRemoteContext
{
    private readonly RemoteLogic _logic;
    private readonly ICommunicator _communicator;
    private readonly ILogger _logger;
    /// <summary>
    /// Incremented with Interlocked before use, so the first local object id created is 1 and
    /// concurrent callers never get the same value.
    /// </summary>
    private long _lastLocalObjectId;
    /// <summary>
    /// Same scheme as the object id counter: the first handle is 1, and every AddRefLocalObject
    /// call gets a new handle, even for the same object.
    /// </summary>
    private long _lastAllocationId;
    /// <summary>
    /// Interlocked.Increment on an Int32 wraps to Int32.MinValue after Int32.MaxValue calls. After
    /// that, TryAdd in InitializeMethodCall throws if a wrapped id is still open.
    /// </summary>
    private Int32 _lastCallId;

    public IExceptionSerializer ExceptionSerializer => _logic.ExceptionSerializer;

    public IRemoteLogicConfigurator Logic => _logic;

    /// <summary>
    /// The handler is attached before any call can be made, so responses to the first outgoing call
    /// are already routed.
    /// </summary>
    public RemoteContext(RemoteLogic logic, ICommunicator communicator, ILogger logger)
    {
        _logic = logic;
        _communicator = communicator;
        _logger = logger;
        _communicator.MessageReceived += OnMessageReceived;
    }

    /// <summary>
    /// Weak cache from remote id to proxy or array. Entries do not keep a proxy alive, and dead
    /// entries are pruned lazily when they are looked up or replaced.
    /// </summary>
    private readonly ConcurrentDictionary<ObjectId, WeakReference> _remoteObjects = [];
    /// <summary>
    /// Weak map from the ids this side handed out to the objects themselves. An object that nobody
    /// else references can still be collected, and its id then stops resolving.
    /// </summary>
    private readonly ConcurrentDictionary<ObjectId, WeakReference> _localObjects = [];
    /// <summary>
    /// Strong references, one per allocation handle, that keep local objects alive while the other
    /// side holds a handle from AddRefLocalObject.
    /// </summary>
    private readonly ConcurrentDictionary<AllocationHandle, Object> _localAllocations = [];
    /// <summary>
    /// Attaches the assigned id to the object itself, so the id lives exactly as long as the object
    /// without keeping it alive.
    /// </summary>
    private readonly ConditionalWeakTable<Object, LocalObjectWrapper> _localObjectWrappers = [];
    /// <summary>
    /// Attaches the remote bookkeeping to a proxy or array. When that object is collected the
    /// wrapper becomes unreachable, and its finalizer releases the remote allocation.
    /// </summary>
    private readonly ConditionalWeakTable<Object, RemoteObjectWrapper> _remoteObjectWrappers = [];
    private readonly ConcurrentBag<Action> _uninitializers = [];
    /// <summary>
    /// Guarded by locking the set itself, because HashSet is not thread-safe and tasks are added
    /// and removed from many threads.
    /// </summary>
    private readonly HashSet<Task> _backgroundTasks = [];
    private readonly ConcurrentDictionary<CallId, RemoteCall> _openCalls = [];
    /// <summary>
    /// Return values that a handled request must keep alive until the caller sends a Cleanup
    /// message for that call id.
    /// </summary>
    private readonly ConcurrentDictionary<CallId, List<Object>> _keptAliveReturnValues = [];
    /// <summary>
    /// Exists only for incoming requests that may be canceled, from their arrival until their
    /// handler finishes.
    /// </summary>
    private readonly ConcurrentDictionary<CallId, CancellationTokenSource> _cancellationTokenSources = [];

    private class LocalObjectWrapper
    {
        public required ObjectId ObjectId { get; init; }
    }

    private class RemoteObjectWrapper
    {
        /// <summary>
        /// Finalizers cannot await, so the release goes through ReleaseRemoteObject, which sends it
        /// as a background task. A wrapper whose Allocation was never set, such as an array whose
        /// background read has not returned, releases nothing.
        /// </summary>
        ~RemoteObjectWrapper()
        {
            if (Allocation.HasValue)
            {
                Context.ReleaseRemoteObject(Allocation.Value);
            }
        }

        public required RemoteContext Context { get; init; }
        public AllocationHandle? Allocation { get; set; }
        public required ObjectId ObjectId { get; init; }
        /// <summary>
        /// Non-null while a background array read is still filling the object. GetArrayAsync and
        /// GetArrayInBackground hand this task to callers so they wait for the data.
        /// </summary>
        public Task? CompletionTask { get; set; }
    }

    /// <summary>
    /// Lookup order: null, then proxies (which carry their own id), then objects that already have
    /// a local or remote wrapper. Only an object found in none of these gets a new local id.
    /// </summary>
    public ObjectId GetObjectId<T>(T obj)
        where T : class
    {
        if (obj is null)
        {
            return ObjectId.Null;
        }

        if (obj is IRemoteProxy proxy)
        {
            return proxy.ObjectId;
        }

        if (_localObjectWrappers.TryGetValue(obj, out var localObjectWrapper))
        {
            return localObjectWrapper.ObjectId;
        }

        if (_remoteObjectWrappers.TryGetValue(obj, out var remoteObjectWrapper))
        {
            return remoteObjectWrapper.ObjectId;
        }

        return CreateObjectId(obj);
    }

    private ObjectId CreateObjectId<T>(T obj)
        where T : class
    {
        // The counter is incremented before knowing whether this thread wins the race below, so a
        // lost race leaves an unused number behind.
        var objectId = new ObjectId(Interlocked.Increment(ref _lastLocalObjectId));

        var localWrapper = new LocalObjectWrapper { ObjectId = objectId };
        _localObjects.TryAdd(objectId, new WeakReference(obj));
        // GetValue installs localWrapper only if no wrapper exists yet. Two threads racing for the
        // same object therefore agree on one wrapper and one id.
        var wrapper = _localObjectWrappers.GetValue(
            obj,
            _ => localWrapper);

        // Only the thread whose wrapper won calls InitializeObject, so each object is initialized
        // once per context.
        if (wrapper == localWrapper)
        {
            _logic.InitializeObject(this, obj);
            return objectId;
        }
        // else: Object wrapper was already created in another thread

        // This is only here for cleanup
        _localObjects.TryRemove(objectId, out _);
        // The losing thread returns the winner's id, which the winner has already stored in
        // _localObjects.
        return wrapper.ObjectId;
    }

    private Boolean TryGetLocalObject<T>(
        ObjectId objectId,
        [MaybeNullWhen(false)]
        out T obj)
        where T : class
    {
        // A found entry does not mean a live object, because the weak reference may point at
        // something already collected.
        if (_localObjects.TryGetValue(objectId, out var weakObject))
        {
            obj = (T)weakObject.Target!;

            if (obj is null)
            {
                // The key-and-value overload removes the entry only if it still holds this same
                // WeakReference, so a reference stored concurrently under the id is not removed.
                _localObjects.TryRemove(new KeyValuePair<ObjectId, WeakReference>(objectId, weakObject));
                return false;
            }

            return true;
        }

        obj = null;
        return false;
    }

    private Boolean TryGetRemoteObject<T>(ObjectId objectId, [MaybeNullWhen(false)] out T obj)
        where T : class
    {
        if (_remoteObjects.TryGetValue(objectId, out var weakObject))
        {
            // The null-forgiving cast is only for the compiler. A collected target gives null,
            // which the next check handles.
            obj = (T)weakObject.Target!;

            if (obj is null)
            {
                // Removes only this exact dead reference, so TryStoreProxy can put a new proxy
                // under the same id.
                _remoteObjects.TryRemove(new KeyValuePair<ObjectId, WeakReference>(objectId, weakObject));
            }

            return obj is not null;
        }

        obj = null;
        return false;
    }

    public Boolean TryGetObject<T>(
        ObjectId objectId,
        [MaybeNullWhen(false)]
        out T obj)
        where T : class
    {
        // A null id resolves successfully to a null object, unlike an unknown or collected id,
        // which returns false.
        if (objectId.IsNull)
        {
            obj = null;
            return true;
        }

        if (objectId.IsLocal)
        {
            return TryGetLocalObject(objectId, out obj);
        }

        return TryGetRemoteObject(objectId, out obj);
    }

    /// <summary>
    /// Unlike TryGetLocalObject, this throws ObjectDisposedException when the id is unknown or its
    /// object has been collected.
    /// </summary>
    public T? GetLocalObject<T>(
        ObjectId objectId)
        where T : class
    {
        if (TryGetLocalObject<T>(objectId, out var obj))
        {
            return obj;
        }

        throw new ObjectDisposedException(
            $"The object<{typeof(T)}> {objectId} no longer exists.");
    }

    public async Task<T?> GetObjectAsync<T>(ObjectId objectId)
        where T : class
    {
        if (objectId.IsNull)
        {
            return null;
        }

        if (objectId.IsLocal)
        {
            return GetLocalObject<T>(objectId);
        }

        if (TryGetRemoteObject(objectId, out T? obj))
        {
            return obj;
        }

        // No cached proxy exists, so the logic builds one bound to this context and id. Another
        // thread may build one for the same id at the same time.
        var rawProxy = await _logic.CreateProxyAsync<T>(
            new RemoteObjectDescriptor
            {
                Context = this,
                ObjectId = objectId,
            }).ConfigureAwait(false);

        // Whether or not this proxy was stored, proxy ends up as the one kept in the cache.
        // Concurrent callers for the same id therefore share one instance, and a proxy that lost
        // the race is simply dropped.
        TryStoreProxy(objectId, rawProxy, out var proxy);
        return proxy;
    }

    /// <summary>
    /// Remote arrays are copied to this side whole, instead of being accessed through a proxy. The
    /// cached copy is returned only after any pending background read into it has finished.
    /// </summary>
    public async Task<T[]?> GetArrayAsync<T>(ObjectId objectId)
        where T : struct
    {
        if (objectId.IsNull)
        {
            return null;
        }

        if (objectId.IsLocal)
        {
            return GetLocalObject<T[]>(objectId);
        }

        if (TryGetRemoteObject(objectId, out T[]? obj))
        {
            // The array may have come from GetArrayInBackground and still be filling, so its
            // completion task is awaited before the array is returned.
            await WaitForBackgroundReadAsync(obj).ConfigureAwait(false);
            return obj;
        }

        async Task WaitForBackgroundReadAsync(T[] array)
        {
            _remoteObjectWrappers.TryGetValue(array, out var wrapper);
            // The null-forgiving access relies on every array cached in _remoteObjects having a
            // wrapper, which both array paths add before storing.
            var completionTask = wrapper!.CompletionTask;
            if (completionTask is not null)
            {
                await completionTask.ConfigureAwait(false);
            }
        }

        async Task<T[]> ReadArray()
        {
            // Array_Initialize returns an allocation handle and then the array contents, read in
            // that order below.
            using var call = InitializeMethodCall(BaseMethodIds.Array_Initialize);
            call.Request.Write(objectId);
            var response = await call.CallAsync().ConfigureAwait(false);

            var allocation = response.ReadAllocationHandle();
            var remoteObject = new RemoteObjectWrapper
            {
                Context = this,
                ObjectId = objectId,
                Allocation = allocation,
            };

            var array = response.ReadBlittable<T>();
            // Attaching the wrapper ties the remote allocation to this array's lifetime, so the
            // finalizer releases it once the array is collected.
            _remoteObjectWrappers.Add(array, remoteObject);

            return array;
        }

        var proxy = await ReadArray().ConfigureAwait(false);
        // If another thread cached an array for this id first, proxy now refers to that array.
        // This thread's copy is discarded, and its wrapper releases its own allocation when
        // collected.
        if (TryStoreProxy(objectId, proxy, out proxy))
        {
            return proxy;
        }

        // The array that won the race may still be filling in the background, so it is awaited
        // before being returned.
        await WaitForBackgroundReadAsync(proxy).ConfigureAwait(false);
        return proxy;
    }

    /// <summary>
    ///     Gets an array from a local or remote <see cref="ObjectId"/>.
    /// </summary>
    /// <typeparam name="T">
    ///     The element type of the array to get.
    /// </typeparam>
    /// <param name="objectId">
    ///     The <see cref="ObjectId"/> identifying the array to get.
    ///     If the id identifies a local object, the equivalent of <see cref="GetLocalObject{T}"/> is invoked.
    ///     Otherwise, an array of type <typeparamref name="T"/> is requested from the other side.
    ///     This is done in the background; the array is filled once the transfer completes.
    /// </param>
    /// <param name="length">
    ///     The length of the array.
    /// </param>
    /// <returns>
    ///     A <see cref="ValueTuple"/> containing the array and a <see cref="Task">task</see> that completes
    ///     once the whole array has been obtained.
    ///     If <paramref name="objectId"/> is null, both are <c>null</c>.
    /// </returns>
    public (T[]? Array, Task? CompletionTask) GetArrayInBackground<T>(ObjectId objectId, Int32 length)
        where T : struct
    {
        // Local and null ids return a null completion task, because there is nothing to wait for.
        if (objectId.IsNull)
        {
            return (null, null);
        }

        if (objectId.IsLocal)
        {
            return (GetLocalObject<T[]>(objectId), null);
        }

        if (TryGetRemoteObject(objectId, out T[]? obj))
        {
            _remoteObjectWrappers.TryGetValue(obj, out var wrapper);
            // An already cached array returns its stored task. That task is null once the read has
            // finished and cleared it.
            return (obj, wrapper!.CompletionTask);
        }

        // The array is allocated with the length the caller supplied, and ReadBlittable fills it
        // in place once the response arrives.
        var array = new T[length];

        // The wrapper starts without an Allocation. The handle is filled in only when the response
        // comes back.
        var remoteObjectWrapper = new RemoteObjectWrapper
        {
            Context = this,
            ObjectId = objectId,
        };

        async Task ReadArrayAsync(T[] array)
        {
            using var call = InitializeMethodCall(BaseMethodIds.Array_Initialize);
            call.Request.Write(objectId);
            var response = await call.CallAsync().ConfigureAwait(false);

            var allocation = response.ReadAllocationHandle();
            remoteObjectWrapper.Allocation = allocation;

            response.ReadBlittable(array);

            // Clearing the task lets later callers see that the data is complete and skip waiting.
            remoteObjectWrapper.CompletionTask = null;
        }

        var completionTask = ReadArrayAsync(array);
        remoteObjectWrapper.CompletionTask = completionTask;

        // The wrapper is attached before the array is published to _remoteObjects. Any thread that
        // finds the cached array therefore also finds its wrapper.
        _remoteObjectWrappers.Add(array, remoteObjectWrapper);
        if (TryStoreProxy(objectId, array, out array))
        {
            return (array, completionTask);
        }

        // The losing thread returns the stored array with that array's own completion task, not
        // the task it started for its discarded array.
        _remoteObjectWrappers.TryGetValue(array, out var existingObjectWrapper);
        return (array, existingObjectWrapper!.CompletionTask);
    }

    private Boolean TryStoreProxy<T>(ObjectId objectId, T proxy, [MaybeNullWhen(false)] out T storedProxy)
        where T : class
    {
        // One WeakReference is created up front and reused on every retry, so TryAdd and TryUpdate
        // store the same instance.
        var weakProxy = new WeakReference(proxy);
        // Retries until this proxy is stored or a live proxy is found. A failed TryUpdate, or an
        // entry removed between TryAdd and TryGetValue, starts the loop again.
        while (true)
        {
            if (_remoteObjects.TryAdd(objectId, weakProxy))
            {
                storedProxy = proxy;
                return true;
            }

            if (_remoteObjects.TryGetValue(objectId, out var weakExistingProxy))
            {
                // A plain cast, so a cached entry of another type under the same id throws
                // InvalidCastException.
                var existingProxy = (T?)weakExistingProxy.Target;
                if (existingProxy is not null)
                {
                    storedProxy = existingProxy;
                    return false;
                }

                // Write again if the existing proxy was collected in the meantime.
                if (!_remoteObjects.TryUpdate(objectId, weakProxy, weakExistingProxy))
                {
                    continue;
                }

                storedProxy = proxy;
                return true;
            }
        }
    }

    public AllocationHandle AddRefLocalObject<T>(ObjectId objectId, out T obj)
        where T : class
    {
        obj = GetLocalObject<T>(objectId);
        // Each call gets a fresh handle, so adding a reference twice to the same object needs two
        // ReleaseLocalObject calls to drop both strong references.
        var allocationHandle = new AllocationHandle(Interlocked.Increment(ref _lastAllocationId));

        _localAllocations.TryAdd(allocationHandle, obj);

        return allocationHandle;
    }

    /// <summary>
    /// Asks the other side for a new allocation handle for the object, which keeps the object alive
    /// there until the handle is released.
    /// </summary>
    public async Task<AllocationHandle> AddRefRemoteObjectAsync(ObjectId objectId)
    {
        using var call = InitializeMethodCall(BaseMethodIds.AddRef);
        call.Request.Write(objectId);
        var response = await call.CallAsync().ConfigureAwait(false);
        return response.ReadAllocationHandle();
    }

    public void ReleaseLocalObject(AllocationHandle allocation)
    {
        // Only the handle is removed. Once the last handle is gone, the object is held only
        // weakly, through _localObjects.
        if (!_localAllocations.TryRemove(allocation, out _))
        {
            // This may also just be at shutdown because the communicator was closed before releasing every object.
            _logger.LogWarning($"Release {allocation} failed");
        }
    }

    public void ReleaseRemoteObject(AllocationHandle allocation)
    {
        // Runs as a fire-and-forget background task so that it can be called from the wrapper
        // finalizer. Failures are logged by RunSafely instead of being thrown.
        RunSafely(() => ReleaseRemoteObjectAsync(allocation));
    }

    public async Task ReleaseRemoteObjectAsync(AllocationHandle allocation)
    {
        using var call = InitializeMethodCall(BaseMethodIds.Release);
        call.Request.Write(allocation);
        await call.CallAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The object is expected to have no wrapper yet, because ConditionalWeakTable.Add throws
    /// ArgumentException for a key that is already present.
    /// </summary>
    public void RegisterRemoteObject(Object obj, ObjectId objectId, AllocationHandle allocation, Task completionTask)
    {
        var wrapper = new RemoteObjectWrapper
        {
            Context = this,
            ObjectId = objectId,
            Allocation = allocation,
            CompletionTask = completionTask,
        };

        _remoteObjectWrappers.Add(obj, wrapper);
    }

    public void RegisterUninitialization(Action uninitialization)
    {
        // The actions are run once each during Dispose, in whatever order the bag hands them out.
        _uninitializers.Add(uninitialization);
    }

    /// <summary>
    /// Cancellation ends quietly and every other exception is logged. The wrapped task therefore
    /// does not fault, and WaitForAllBackgroundTasksAsync is not interrupted by a failing action.
    /// </summary>
    private void RunSafely(Action action)
    {
        var backgroundTask = Task.Run(() =>
        {
            try
            {
                action.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Intentionally empty
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        });
        EnqueueBackgroundTask(backgroundTask);
    }

    private void RunSafely(Func<Task> action)
    {
        var backgroundTask = Task.Run(async () =>
        {
            try
            {
                // Awaiting inside the try makes asynchronous failures of the returned task reach
                // the same handlers as synchronous ones.
                await action.Invoke().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Intentionally empty
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        });
        EnqueueBackgroundTask(backgroundTask);
    }

    private void EnqueueBackgroundTask(Task task)
    {
        // The task is added before the continuation is attached, so a task that has already
        // finished is still removed by its continuation.
        lock (_backgroundTasks)
        {
            _backgroundTasks.Add(task);
        }

        // The static lambda receives the set as state instead of capturing this. The continuation
        // only removes its own task.
        task.ContinueWith(static (t, state) =>
        {
            var tasks = (HashSet<Task>)state!;
            lock (tasks)
            {
                _ = tasks.Remove(t);
            }
        }, _backgroundTasks);
    }

    public async Task WaitForAllBackgroundTasksAsync()
    {
        // Tasks being awaited can enqueue new tasks, for example a handled request that sends
        // messages. So the method loops until a snapshot comes back empty.
        while (true)
        {
            Task[] currentTasks;
            lock (_backgroundTasks)
            {
                currentTasks = _backgroundTasks.ToArray();
                // Clearing the set after the snapshot means later removals by continuations are
                // harmless no-ops, and tasks added meanwhile are picked up by the next pass.
                _backgroundTasks.Clear();
            }

            if (currentTasks.Length == 0)
            {
                break;
            }

            await Task.WhenAll(currentTasks).ConfigureAwait(false);
        }
    }

    private static ArraySegment<Byte> ToArraySegment(MemoryStream stream)
    {
        // TryGetBuffer returns the stream's own buffer without copying when it can. Otherwise
        // ToArray makes a copy.
        return stream.TryGetBuffer(out var segment) ? segment : stream.ToArray();
    }

    private static MemoryStream ToMemoryStream(ArraySegment<Byte> bytes)
    {
        // Wraps the segment's bytes without copying them. The stream is read-only and covers only
        // Offset through Offset + Count.
        return new MemoryStream(bytes.Array!, bytes.Offset, bytes.Count, writable: false);
    }

    protected override void Dispose(Boolean disposing)
    {
        // Unsubscribing comes first, so no new messages are dispatched while the rest of the
        // context is being torn down.
        _communicator.MessageReceived -= OnMessageReceived;

        while (_uninitializers.TryTake(out var uninitialization))
        {
            uninitialization();
        }

        // Only proxies that are still alive and implement IDisposable are disposed. A failure is
        // logged so the remaining proxies still get disposed.
        foreach (var weakObject in _remoteObjects.Values)
        {
            if (weakObject.Target is IDisposable disposable)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception)
                {
                    _logger.LogWarning($"Could not dispose {disposable}");
                }
            }
        }

        // Fails every call that is still waiting for a response, so callers of CallAsync do not
        // hang after the context is disposed.
        ForceCloseOpenCalls();
    }

    public Boolean SuppressContextFlow { get; init; }

    /// <summary>
    /// AddRef, Release and Array_Initialize are sent without any execution context. Every other
    /// method carries one.
    /// </summary>
    private static Boolean UsesContext(MethodId methodId)
    {
        return !(methodId.Equals(BaseMethodIds.AddRef)
            || methodId.Equals(BaseMethodIds.Release)
            || methodId.Equals(BaseMethodIds.Array_Initialize));
    }

    // AsyncLocal means the value flows like a logical thread-local variable through all asynchronous methods.
    // This variable is not suppressed from ExecutionContext flow, so it "leaks" and flows over to the other side.
    // Use this variable to store the execution context of the current remote method (handler).
    // Every method on RemoteContext can then access the correct execution context for the current remote call.
    // Using one ExecutionContext per RemoteContext is incorrect, because we can handle multiple remote methods simultaneously.
    private static readonly AsyncLocal<IRemoteExecutionContext?> RemoteExecutionContext = new AsyncLocal<IRemoteExecutionContext?>();

    /// <summary>
    /// The call is registered in _openCalls before its header is written, so the response can be
    /// matched to it by id. The caller must dispose the returned call, which is how the cleanup
    /// message is sent and leftover response data is detected.
    /// </summary>
    public IRemoteCall InitializeMethodCall(MethodId methodId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var callId = new CallId(Interlocked.Increment(ref _lastCallId));

        var call = new RemoteCall(this, callId, cancellationToken);
        if (!_openCalls.TryAdd(callId, call))
        {
            throw new InvalidOperationException($"Failed to open call {callId}");
        }

        // Besides the call and method ids, the header records whether the token can be canceled.
        // The receiver uses this to decide whether to create a cancellation source.
        RemoteMessage.WriteRequestHeader(call.Request, callId, methodId, cancellationToken.CanBeCanceled);

        // Two entries are always written after the header, with null ids standing in for calls
        // that carry no context. HandleRequestAsync reads them back in the same order: first as a
        // remote IRemoteExecutionContext reference, then as a local ExecutionContext reference.
        if (UsesContext(methodId))
        {
            if (SuppressContextFlow)
            {
                call.Request.Write(ObjectId.Null);
            }
            else
            {
                // Captures the caller's ExecutionContext and writes it by reference, so the
                // receiver gets an id for it rather than a copy.
                var executionContext = ExecutionContext.Capture();
                call.Request.WriteReference(executionContext);
            }

            // Inside a handler started by HandleRequestAsync, this holds the context received with
            // that request, so nested calls pass it on. Outside a handler it is null.
            var remoteContext = RemoteExecutionContext.Value;
            call.Request.WriteReference(remoteContext);
        }
        else
        {
            call.Request.Write(ObjectId.Null); // No execution context.
            call.Request.Write(ObjectId.Null); // No remote execution context.
        }

        return call;
    }

    /// <summary>
    /// Runs on the communicator's thread. Each branch parses the message and then moves any real
    /// work into a background task, so this handler returns quickly.
    /// </summary>
    private void OnMessageReceived(Object? sender, MessageReceivedEventArgs e)
    {
        var message = e.Message;
        switch (RemoteMessage.GetKind(message))
        {
            case RemoteMessage.Kind.Request:
                {
                    var (callId, methodId, mayBeCanceled, body) = RemoteMessage.ParseRequestMessage(message);

                    // A request that cannot be canceled gets no token source, so a Cancellation
                    // message for its id finds nothing and is ignored.
                    if (mayBeCanceled)
                    {
                        // This must be done before returning to the caller, so the cancellation token exists right away!
                        var cancellationTokenSource = new CancellationTokenSource();
                        _cancellationTokenSources[callId] = cancellationTokenSource;

                        RunSafely(async () =>
                        {
                            try
                            {
                                await HandleRequestAsync(callId, methodId, body, cancellationTokenSource.Token).ConfigureAwait(false);
                            }
                            finally
                            {
                                // The source is removed before it is disposed, so the Cancellation
                                // branch stops finding it once the handler has finished.
                                _cancellationTokenSources.TryRemove(callId, out _);
                                cancellationTokenSource.Dispose();
                            }
                        });
                    }
                    else
                    {
                        RunSafely(() => HandleRequestAsync(callId, methodId, body, CancellationToken.None));
                    }
                    break;
                }

            case RemoteMessage.Kind.Response:
                {
                    var (callId, cleanup, body) = RemoteMessage.ParseResponseMessage(message);

                    // GetCall removes the call, so a second response for the same id throws
                    // InvalidOperationException on this thread instead of completing anything.
                    var respondedCall = GetCall(callId);
                    // Complete the calling task in the background, because it may suspend.
                    RunSafely(() => respondedCall.HandleResponse(body, cleanup));
                }
                break;

            case RemoteMessage.Kind.Exception:
                {
                    var (callId, cleanup, body) = RemoteMessage.ParseExceptionMessage(message);

                    var failedCall = GetCall(callId);
                    // Complete the calling task in the background, because it may suspend.
                    RunSafely(() => failedCall.HandleExceptionAsync(body, cleanup));
                }
                break;

            case RemoteMessage.Kind.Cleanup:
                {
                    var callId = RemoteMessage.ParseCleanupMessage(message);
                    // Only requests whose response was flagged with SetCleanupRequired have an
                    // entry here. A Cleanup message for any other id does nothing.
                    if (_keptAliveReturnValues.TryRemove(callId, out var returnValues))
                    {
                        // These values will be disposed if they were created only for this return value.
                        returnValues.Clear();
                    }
                }
                break;

            case RemoteMessage.Kind.Cancellation:
                {
                    var callId = RemoteMessage.ParseCancellationMessage(message);

                    if (_cancellationTokenSources.TryGetValue(callId, out var cancellationToken))
                    {
                        // Schedule as background task to "wake up" dispatcher
                        // to throw TaskCanceledExeption if we canceled the task.
                        RunSafely(cancellationToken.Cancel);
                    }
                }
                break;

            default:
                // Any message kind not handled above throws on the communicator's thread.
                throw new SerializationException($"Received message has the invalid type {RemoteMessage.GetKind(message)}");
        }
    }

    private async Task HandleRequestAsync(CallId callId, MethodId methodId, ArraySegment<Byte> requestBody, CancellationToken cancellationToken)
    {
        // The request is read from a read-only view over the received bytes. The response is built
        // in a fresh stream.
        using var requestStream = ToMemoryStream(requestBody);
        using var responseStream = new MemoryStream();
        var keptAliveReturnValues = new List<Object>();

        using (var requestReader = new RemoteBinaryReader(this, requestStream, suppressDisposal: true))
        using (var responseWriter = new RemoteBinaryWriter(this, o => keptAliveReturnValues.Add(o), responseStream, suppressDisposal: true))
        {
            // The response header is written before the handler runs, so the handler's output
            // follows it directly in the same stream.
            RemoteMessage.WriteResponseHeader(responseWriter, callId);
            try
            {
                // The execution context must be received first, so it can wrap and seep down into execution.
                var remoteContext = await requestReader.ReadReferenceAsync<IRemoteExecutionContext>();
                // The null-forgiving operator only silences the compiler. When the caller
                // suppressed context flow, a null id was written here.
                var executionContext = requestReader.ReadLocalReference<ExecutionContext>()!;
                // The handler runs inside the execution context received from the caller, so
                // values such as AsyncLocal data from that context are visible to it.
                await ExecutionContextExtensions.Run(executionContext, async () =>
                {
                    // Set the explicitly as async local. Important, so this overrides the execution context run above.
                    // Only required, if running a method.
                    // The deserialization executes any user code in the deserializer.
                    RemoteExecutionContext.Value = remoteContext;
                    try
                    {
                        await _logic.HandleMethodAsync(methodId, requestReader, responseWriter, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        RemoteExecutionContext.Value = null;
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Whatever the handler had already written to the response stream is discarded.
                // The caller receives an exception message instead.
                await SendExceptionAsync(exception).ConfigureAwait(false);
                return;
            }
        }

        // Taken after the writer's using block has ended, so the writer is disposed before the
        // bytes are sent.
        var responseBody = ToArraySegment(responseStream);

        // Only store keptAliveReturnValues if any return value should be possibly kept alive (even if not).
        if (keptAliveReturnValues.Count > 0)
        {
            // The flag tells the caller to send a Cleanup message. RemoteCall.Dispose sends it,
            // and the Cleanup branch then drops the stored values.
            RemoteMessage.SetCleanupRequired(responseBody);
            _keptAliveReturnValues.TryAdd(callId, keptAliveReturnValues);
        }

        await _communicator.SendMessageAsync(responseBody).ConfigureAwait(false);

        // The check runs after the response has been sent, so the caller still gets its result.
        // The exception then surfaces through RunSafely, which logs it.
        if (requestStream.Position != requestStream.Length)
        {
            throw new SerializationException("Method handler didn't read the whole request body.");
        }

        async Task SendExceptionAsync(Exception exception)
        {
            // A separate list and writer are used, because the exception may itself reference
            // objects that must stay alive until cleanup.
            var keptAliveReturnValues = new List<Object>();
            using var errorStream = new MemoryStream();
            using (var responseWriter = new RemoteBinaryWriter(this, o => keptAliveReturnValues.Add(o), errorStream, suppressDisposal: true))
            {
                RemoteMessage.WriteExceptionHeader(responseWriter, callId);
                ExceptionSerializer.Serialize(responseWriter, exception);
            }
            var errorBody = ToArraySegment(errorStream);

            // Only store keptAliveReturnValues if any return value should be possibly kept alive (even if not).
            if (keptAliveReturnValues.Count > 0)
            {
                RemoteMessage.SetCleanupRequired(errorBody);
                _keptAliveReturnValues.TryAdd(callId, keptAliveReturnValues);
            }

            await _communicator.SendMessageAsync(errorBody).ConfigureAwait(false);
        }
    }

    private RemoteCall GetCall(CallId callId)
    {
        // The call is removed as it is found, so each call id can complete only once.
        if (!_openCalls.TryRemove(callId, out var call))
        {
            throw new InvalidOperationException($"Failed to find open call {callId}");
        }

        return call;
    }

    private void ForceCloseOpenCalls()
    {
        // The calls are not removed from _openCalls. ForceClose uses TrySetException, so calls
        // that are already completed are not affected.
        foreach (var openCall in _openCalls.Values)
        {
            openCall.ForceClose();
        }
    }

    private class RemoteCall : Disposable, IRemoteCall
    {
        private readonly RemoteContext _context;
        private readonly CallId _callId;
        /// <summary>
        /// Only read after construction, to check for cancellation and to register the callback
        /// that sends a Cancellation message.
        /// </summary>
        private CancellationToken _cancellationToken;

        private readonly TaskCompletionSource<ArraySegment<Byte>> _completionSource;
        private readonly MemoryStream _requestStream;
        private RemoteBinaryReader? _response;
        private RemoteMessage.Cleanup _cleanup;
        private readonly List<Object> _keptAliveArguments = [];
        private CancellationTokenRegistration _registeredCancellationAction;

        public RemoteCall(RemoteContext context, CallId callId, CancellationToken cancellationToken)
        {
            _context = context;
            _callId = callId;
            _cancellationToken = cancellationToken;
            // RunContinuationsAsynchronously keeps the code awaiting CallAsync from running inline
            // inside HandleResponse or HandleExceptionAsync.
            _completionSource = new TaskCompletionSource<ArraySegment<byte>>(TaskCreationOptions.RunContinuationsAsynchronously);
            _requestStream = new MemoryStream();
            // Arguments that the writer reports are held here, so they stay alive until the other
            // side has answered.
            Request = new RemoteBinaryWriter(_context, o => _keptAliveArguments.Add(o), _requestStream, suppressDisposal: false);
        }

        public RemoteBinaryWriter Request { get; }

        /// <summary>
        /// The response reader is returned to the caller. The call itself still has to be disposed
        /// afterwards, so cleanup and the unread-data check can run.
        /// </summary>
        public async Task<RemoteBinaryReader> CallAsync()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            var request = ToArraySegment(_requestStream);
            // The request is sent before the cancellation callback is registered. A Cancellation
            // message therefore cannot be sent ahead of its request, which the other side would
            // ignore as an unknown call.
            await _context._communicator.SendMessageAsync(request).ConfigureAwait(false);

            // Canceling after the request has been sent asks the other side to cancel its handler.
            // This call keeps waiting until a response or exception actually arrives.
            _registeredCancellationAction = _cancellationToken.Register(() =>
            {
                _context.RunSafely(async () =>
                {
                    var message = RemoteMessage.CreateCancellationMessage(_callId);
                    await _context._communicator.SendMessageAsync(message);
                });
            });

            var responseBody = await _completionSource.Task.ConfigureAwait(false);
            var responseStream = ToMemoryStream(responseBody);

            _response = new RemoteBinaryReader(_context, responseStream, suppressDisposal: false);
            return _response;
        }

        public void HandleResponse(ArraySegment<Byte> responseBody, RemoteMessage.Cleanup cleanup)
        {
            // The cleanup flag is stored here and acted on when the call is disposed.
            _cleanup = cleanup;
            // Once the other side has answered, it no longer needs the arguments, so the strong
            // references are dropped.
            _keptAliveArguments.Clear();
            _registeredCancellationAction.Dispose();

            _completionSource.TrySetResult(responseBody);
        }

        public async Task HandleExceptionAsync(ArraySegment<Byte> exceptionBody, RemoteMessage.Cleanup cleanup)
        {
            _cleanup = cleanup;
            _keptAliveArguments.Clear();
            _registeredCancellationAction.Dispose();

            using var exceptionStream = ToMemoryStream(exceptionBody);
            try
            {
                var responseReader = new RemoteBinaryReader(_context, exceptionStream, suppressDisposal: false);
                // If deserializing the exception fails, the task is faulted with that failure
                // instead, so the caller never waits forever.
                var exception = await _context.ExceptionSerializer.DeserializeAsync(responseReader);
                _completionSource.TrySetException(exception);
            }
            catch (Exception deserializationException)
            {
                _completionSource.TrySetException(deserializationException);
            }
        }

        public void ForceClose()
        {
            // Used by ForceCloseOpenCalls during Dispose. A call that already has a result or an
            // exception keeps it.
            _completionSource.TrySetException(new RemoteConnectionDisconnectedException());
        }

        /// <summary>
        /// The cleanup message is sent as a background task so that disposal does not block. An
        /// incompletely read response throws on explicit disposal but is only logged when called
        /// from the finalizer.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (_cleanup == RemoteMessage.Cleanup.CleanupRequired)
                {
                    var message = RemoteMessage.CreateCleanupMessage(_callId);
                    _context.RunSafely(() => _context._communicator.SendMessageAsync(message));
                }

                if (_response?.BaseStream is { } responseStream && responseStream.Position != responseStream.Length)
                {
                    throw new SerializationException(
                        "Calling method didn't read the whole response body.");
                }
            }
            catch (Exception exception) when (!disposing)
            {
                _context._logger.LogException(exception);
            }
        }
    }
}
