/*
 * Declares the hooks through which remote logic is configured: exception serialization, proxy
 * factories and initialization callbacks per type, and handlers bound to method ids.
 */
namespace Eltador.Remote;

public interface IExceptionSerializer
{
    void Serialize(RemoteBinaryWriter writer, Exception exception);
    Task<Exception> DeserializeAsync(RemoteBinaryReader reader);
}

/// <summary>
/// Builds a proxy of type T from a descriptor carrying the owning context and the remote object id.
/// </summary>
public delegate Task<T> ProxyFactoryMethod<T>(RemoteObjectDescriptor descriptor)
    where T : class;

public delegate void InitializationMethod<T>(IRemoteContext context, T target)
    where T : class;

public interface IRemoteLogicConfigurator
{
    ILoggerFactory LoggerFactory { get; }

    /// <summary>
    /// Both registrations are keyed by the type argument T.
    /// </summary>
    void RegisterFactory<T>(ProxyFactoryMethod<T> factoryMethod)
        where T : class;

    void RegisterInitialization<T>(InitializationMethod<T> initializationMethod)
        where T : class;

    void RegisterMethod(MethodId methodId, MessageHandler handler);

    void RegisterException<TException>(ExceptionSerializer.Serializer<TException> serializer,
        ExceptionSerializer.Deserializer<TException> deserializer)
        where TException : Exception;
}
