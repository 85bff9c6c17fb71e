/*
 * Keeps the registries that drive remote calls: an exception serializer, proxy factories and
 * object initializers keyed by type, and message handlers keyed by MethodId. The constructor fills
 * these with the built-in reference-counting and array handlers, the execution-context type, and
 * serializers for seven common exception types. Incoming requests reach HandleMethodAsync, which
 * looks up the handler for the method id and runs it against the request reader and response
 * writer. The registries are plain dictionaries with no locking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Remote;

public class RemoteLogic : IRemoteLogicConfigurator
{
    public IExceptionSerializer ExceptionSerializer { get { return _exceptionSerializer; } }
    public ILoggerFactory LoggerFactory { get; }

    private readonly ExceptionSerializer _exceptionSerializer = new();
    /// <summary>
    /// Each factory is wrapped so that it returns object, which lets factories for different T
    /// share one dictionary. CreateProxyAsync casts the result back to T.
    /// </summary>
    private readonly Dictionary<System.Type, ProxyFactoryMethod<object>> _factories = [];
    /// <summary>
    /// RegisterMethod uses Add, so registering a second handler for an id that is already present,
    /// including the three base ids, throws.
    /// </summary>
    private readonly Dictionary<MethodId, MessageHandler> _methodHandlers = [];
    /// <summary>
    /// Several initializers may exist per type, and InitializeObject runs them in the order they
    /// were registered.
    /// </summary>
    private readonly Dictionary<System.Type, List<InitializationMethod<object>>> _initializers = [];

    public RemoteLogic(ILoggerFactory loggerFactory)
    {
        LoggerFactory = loggerFactory;

        // These ids get handlers before any user registration, so HandleMethodAsync can always
        // dispatch them.
        RegisterMethod(BaseMethodIds.AddRef, OnAddRefAsync);
        RegisterMethod(BaseMethodIds.Release, OnReleaseAsync);
        RegisterMethod(BaseMethodIds.Array_Initialize, OnArrayInitializeAsync);

        // Register remote logic and exceptions

        RemoteExecutionContext.Configure(this);

        // Each deserializer receives the message and inner exception already read. Each serializer
        // writes only the type-specific fields that follow them, and the plain exception types
        // here write nothing extra.
        RegisterException<System.Exception>(
            (writer, e) =>
            {
                // No additional data
            },
            (reader, exceptionMessage, innerException) =>
            {
                return Task.FromResult(new System.Exception(exceptionMessage, innerException));
            });

        RegisterException<System.InvalidOperationException>(
            (writer, e) =>
            {
                // No additional data
            },
            (reader, exceptionMessage, innerException) =>
            {
                return Task.FromResult(new System.InvalidOperationException(exceptionMessage, innerException));
            });

        RegisterException<System.OperationCanceledException>(
            (writer, e) =>
            {
                // No additional data
            },
            (reader, exceptionMessage, innerException) =>
            {
                return Task.FromResult(new System.OperationCanceledException(exceptionMessage, innerException));
            });

        RegisterException<System.Threading.Tasks.TaskCanceledException>(
            (writer, e) =>
            {
                // No additional data
            },
            (reader, exceptionMessage, innerException) =>
            {
                return Task.FromResult(new System.Threading.Tasks.TaskCanceledException(exceptionMessage, innerException));
            });

        RegisterException<ArgumentException>(
            (writer, e) =>
            {
                // ParamName can be null, so it is written as nullable, and the deserializer reads
                // it back in the same position.
                writer.WriteNullable(e.ParamName);
            },
            (reader, exceptionMessage, innerException) =>
            {
                string paramName = reader.ReadNullableString();
                return Task.FromResult(new ArgumentException(exceptionMessage, paramName, innerException));
            });

        RegisterException<ArgumentNullException>(
            (writer, e) =>
            {
                writer.WriteNullable(e.ParamName);
            },
            (reader, exceptionMessage, innerException) =>
            {
                string paramName = reader.ReadNullableString();
                // ArgumentNullException has no constructor that takes a param name, a message and
                // an inner exception together. When an inner exception exists, the param name is
                // dropped. Otherwise the (paramName, message) constructor is used, which puts its
                // arguments in the opposite order from ArgumentException.
                if (innerException != null)
                {
                    return Task.FromResult(new ArgumentNullException(exceptionMessage, innerException));
                }
                else
                {
                    return Task.FromResult(new ArgumentNullException(paramName, exceptionMessage));
                }
            });

        RegisterException<ArgumentOutOfRangeException>(
            (writer, e) =>
            {
                writer.WriteNullable(e.ParamName);
            },
            (reader, exceptionMessage, innerException) =>
            {
                string paramName = reader.ReadNullableString();
                // This follows the same constructor limitation and argument order as
                // ArgumentNullException above.
                if (innerException != null)
                {
                    return Task.FromResult(new ArgumentOutOfRangeException(exceptionMessage, innerException));
                }
                else
                {
                    return Task.FromResult(new ArgumentOutOfRangeException(paramName, exceptionMessage));
                }
            });
    }

    public void RegisterException<TException>(ExceptionSerializer.Serializer<TException> serializer, ExceptionSerializer.Deserializer<TException> deserializer)
        where TException : System.Exception
    {
        _exceptionSerializer.Register(serializer, deserializer);
    }

    // Factories

    public void RegisterFactory<T>(ProxyFactoryMethod<T> factoryMethod) where T : class
    {
        // A second factory for the same T throws from Dictionary.Add.
        _factories.Add(typeof(T), new ProxyFactoryMethod<object>(async descriptor => await factoryMethod(descriptor).ConfigureAwait(false)));
    }

    public async Task<T> CreateProxyAsync<T>(RemoteObjectDescriptor descriptor) where T : class
    {
        // The lookup is on the exact typeof(T), so a factory registered for a base type or
        // interface is not used. A missing entry throws KeyNotFoundException.
        return (T)await _factories[typeof(T)](descriptor).ConfigureAwait(false);
    }

    // Initializers

    public void RegisterInitialization<T>(InitializationMethod<T> initializationMethod) where T : class
    {
        // The list is created the first time an initializer is registered for T.
        if (!_initializers.TryGetValue(typeof(T), out List<InitializationMethod<object>>? initializers))
        {
            initializers = [];
            _initializers[typeof(T)] = initializers;
        }

        // The cast back to T holds because InitializeObject only reaches this list through the
        // typeof(T) key.
        initializers.Add((context, target) => initializationMethod(context, (T)target));
    }

    public void InitializeObject<T>(IRemoteContext context, T obj) where T : class
    {
        // The key is the static type T, not obj's runtime type. A type with no initializers is a
        // no-op.
        if (_initializers.TryGetValue(typeof(T), out var initializers))
        {
            foreach (var i in initializers)
            {
                i(context, obj);
            }
        }
    }

    // Method handlers

    public void RegisterMethod(MethodId methodId, MessageHandler handler)
    {
        _methodHandlers.Add(methodId, handler);
    }

    public async Task HandleMethodAsync(MethodId methodId, RemoteBinaryReader request, RemoteBinaryWriter response, CancellationToken cancellationToken)
    {
        // An unknown id surfaces as NotImplementedException to the caller of HandleMethodAsync.
        if (!_methodHandlers.TryGetValue(methodId, out var handler))
        {
            throw new NotImplementedException($"MethodId {methodId} does not exist");
        }

        await handler(request, response, cancellationToken).ConfigureAwait(false);
    }

    // Base methods

    private static Task OnAddRefAsync(RemoteBinaryReader request, RemoteBinaryWriter response, CancellationToken cancellationToken)
    {
        // Read request
        var objectId = request.ReadObjectId();

        // Process request
        var result = request.Context.AddRefLocalObject<object>(objectId, out _);

        // Write response
        response.Write(result);

        // The base handlers do their work synchronously and return an already completed task.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Release writes no response body.
    /// </summary>
    private static Task OnReleaseAsync(RemoteBinaryReader request, RemoteBinaryWriter response, CancellationToken cancellationToken)
    {
        // Read request
        var allocationHandle = request.ReadAllocationHandle();

        // Process request
        request.Context.ReleaseLocalObject(allocationHandle);

        return Task.CompletedTask;
    }

    private static Task OnArrayInitializeAsync(RemoteBinaryReader request, RemoteBinaryWriter response, CancellationToken cancellationToken)
    {
        // Read request
        var objectId = request.ReadObjectId();

        // Process request
        var allocationHandle = request.Context.AddRefLocalObject<Array>(objectId, out var array);
        // AddRefLocalObject has already taken a reference, so if writing the handle or array
        // contents fails, the reference is released before rethrowing. Without this, the array
        // would stay referenced with no handle delivered to the remote side.
        try
        {
            // Write result
            response.Write(allocationHandle);
            response.WriteBlittable(array);
        }
        catch
        {
            request.Context.ReleaseLocalObject(allocationHandle);
            throw;
        }

        return Task.CompletedTask;
    }
}
