using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Remote;

/// <summary>
/// Extensions for the <see cref="IRemoteLogicConfigurator"/> interface.
/// </summary>
public static class RemoteLogicConfiguratorExtensions
{
    /// <summary>
    /// Defines a type that can be used remotely. Defining a type can then extended on the defined type using the
    /// <see cref="RemoteLogicConfigurator{TInterface, TRemote}"/> fluent API. By choosing which methods to extend and
    /// how distributed reference counting is going to be done.
    /// </summary>
    /// <param name="logic">The logic configurator.</param>
    /// <param name="useWeakReference">Used weak reference for distributed reference counting?</param>
    /// <typeparam name="TInterface">
    /// The type of the interface that defines what is going to be remotely usable.
    /// </typeparam>
    /// <typeparam name="TRemote">
    /// The type of the concrete Remote Proxy implementation that extends from <see cref="RemoteProxy{T}"/> using
    /// <typeparamref name="TInterface"/> as a type parameter.
    /// </typeparam>
    /// <returns>
    /// The logic extender for <typeparamref name="TRemote"/>. An opportunity to call additional <c>Logic().*()</c>
    /// extension methods to tweak the behavior of the defined type.
    /// </returns>
    public static RemoteLogicConfigurator<TInterface, TRemote> DefineType<TInterface, TRemote>(
        this IRemoteLogicConfigurator logic,
        bool useWeakReference = false)
        where TInterface : class
        where TRemote : RemoteProxy<TInterface>, TInterface
    {
        // The type is not registered here. Nothing takes effect until Factory, Method or Event is
        // called on the returned configurator, and each of those calls registers directly on the
        // logic configurator.
        return new RemoteLogicConfigurator<TInterface, TRemote>(logic, useWeakReference);
    }

    /// <summary>
    /// Registers a remote callable method for remote execution.
    /// </summary>
    /// <param name="logic">The logic configurator.</param>
    /// <param name="methodId">The id of the registered method.</param>
    /// <param name="method">The method to invoke when remotely executing the registered method.</param>
    public static void RegisterMethod(
        this IRemoteLogicConfigurator logic,
        MethodId methodId,
        Func<RemoteBinaryReader, RemoteBinaryWriter, Task> method)
    {
        // This adapts a handler that takes no cancellation token to the three-argument form. The
        // token passed to the wrapper is discarded, so this handler never observes cancellation.
        logic.RegisterMethod(
            methodId,
            (request, response, _) => method(request, response));
    }

    /// <summary>
    /// A fluent API for extending a type defined to remote methods and events.
    /// </summary>
    /// <typeparam name="TInterface">The interface used for remote type identifiers.</typeparam>
    /// <typeparam name="TRemote">The concrete <see cref="RemoteProxy{T}"/> implementation.</typeparam>
    public class RemoteLogicConfigurator<TInterface, TRemote>
        where TInterface : class
        where TRemote : RemoteProxy<TInterface>, TInterface
    {
        private readonly IRemoteLogicConfigurator _logic;
        /// <summary>
        /// This flag selects between two kinds of proxy. When it is true, proxies never take a
        /// distributed reference and their Allocation is left unset. When it is false, every proxy
        /// built by a factory holds an allocation handle obtained from the other side.
        /// </summary>
        private readonly bool _useWeakReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteLogicConfigurator{TInterface,TRemote}"/> class.
        /// </summary>
        /// <param name="logic">The logic configurator.</param>
        /// <param name="useWeakReference">
        /// If true, distributed reference counting will be done with a weak reference.
        /// </param>
        public RemoteLogicConfigurator(IRemoteLogicConfigurator logic, bool useWeakReference)
        {
            _logic = logic;
            _useWeakReference = useWeakReference;
        }

        /// <summary>
        /// A factory method for instantiating a <see cref="RemoteProxy{TInterface}"/> and any references concrete
        /// implementing proxies. It's used for constructing the proxy when it is encountered while reading from
        /// message streams.
        /// </summary>
        /// <returns>A reference to an remoted objects via a remote proxy.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Factory()
        {
            // One logger is created per Factory call and shared by every proxy that factory later
            // builds.
            var logger = _logic.LoggerFactory.CreateLogger<TRemote>();
            if (_useWeakReference)
            {
                // In weak mode no reference is added on the owning side. The proxy only carries
                // the descriptor, so the factory completes synchronously.
                _logic.RegisterFactory<TInterface>(descriptor =>
                {
                    var proxy = Activator.CreateInstance<TRemote>();
                    proxy.Descriptor = descriptor;
                    proxy.Logger = logger;
                    return Task.FromResult<TInterface>(proxy);
                });
            }
            else
            {
                _logic.RegisterFactory<TInterface>(async descriptor =>
                {
                    // In strong mode the remote reference is added before the proxy exists. The
                    // returned handle then becomes the proxy's Allocation, which ties the proxy to
                    // one counted reference on the owning side.
                    var allocation = await descriptor.Context
                                                     .AddRefRemoteObjectAsync(descriptor.ObjectId)
                                                     .ConfigureAwait(false);
                    var proxy = Activator.CreateInstance<TRemote>();
                    proxy.Descriptor = descriptor;
                    proxy.Allocation = allocation;
                    proxy.Logger = logger;
                    return proxy;
                });
            }

            return this;
        }

        /// <summary>
        /// A factory method for instantiating a <see cref="RemoteProxy{TInterface}"/> and any references concrete
        /// implementing proxies. It's used for constructing the proxy when it is encountered while reading from
        /// message streams.
        /// </summary>
        /// <param name="initializationMethodId">
        /// The method id of the initialization method for a given type. It is an additional remote execution method
        /// used to construct and configure the corresponding local object for a remote proxy.
        /// </param>
        /// <param name="serializer">A method that is responsible for serializing the object of a given object id.</param>
        /// <param name="deserializer">
        /// A method the deserializes the output of the <paramref name="serializer"/> method and constructs the expected
        /// remote proxy.
        /// </param>
        /// <returns>A reference to an remoted objects via a remote proxy.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Factory(
            MethodId initializationMethodId,
            FactorySerializer serializer,
            FactoryDeserializer deserializer)
        {
            var logger = _logic.LoggerFactory.CreateLogger<TRemote>();
            if (_useWeakReference)
            {
                // This is the owning side of the initialization call in weak mode. The target is
                // resolved from the request without adding a reference, and only the serializer's
                // output is sent back.
                _logic.RegisterMethod(initializationMethodId, (request, response, _) =>
                {
                    var target = request.ReadLocalReference<TInterface>();
                    serializer(response, target);
                    return Task.CompletedTask;
                });

                _logic.RegisterFactory<TInterface>(async descriptor =>
                {
                    // The call is disposed when the factory returns. The deserializer therefore
                    // reads the response while the call is still alive, inside this scope.
                    using var call = descriptor.Context.InitializeMethodCall(initializationMethodId);
                    // The request carries only the object id. The registered initialization method
                    // reads exactly this value back, as a local reference in weak mode and as an
                    // object id in strong mode.
                    call.Request.Write(descriptor.ObjectId);
                    var response = await call.CallAsync().ConfigureAwait(false);
                    var proxy = await deserializer(response).ConfigureAwait(false);
                    proxy.Descriptor = descriptor;
                    proxy.Logger = logger;
                    return proxy;
                });
            }
            else
            {
                _logic.RegisterMethod(initializationMethodId, (request, response, _) =>
                {
                    // This is the owning side in strong mode. The object is resolved and its count
                    // raised in one step, and the allocation is written first. The factory reads
                    // the handle before handing the rest of the response to the deserializer, so
                    // the two sides must keep this order.
                    var objectId = request.ReadObjectId();
                    var allocation = request.Context.AddRefLocalObject(objectId, out TInterface target);

                    response.Write(allocation);
                    try
                    {
                        serializer(response, target);
                    }
                    catch
                    {
                        // If serialization fails, the reference just added is released before
                        // rethrowing. Without this release, the count raised for a proxy that will
                        // never be built would stay raised.
                        request.Context.ReleaseLocalObject(allocation);
                        throw;
                    }

                    return Task.CompletedTask;
                });

                _logic.RegisterFactory<TInterface>(async descriptor =>
                {
                    using var call = descriptor.Context.InitializeMethodCall(initializationMethodId);
                    call.Request.Write(descriptor.ObjectId);
                    var response = await call.CallAsync().ConfigureAwait(false);

                    // The handle is read before deserializing because it precedes the serializer's
                    // data in the response. It is held in a nullable local so the finally block
                    // can tell whether ownership has passed to the proxy.
                    AllocationHandle? allocation = response.ReadAllocationHandle();
                    try
                    {
                        var proxy = await deserializer(response).ConfigureAwait(false);
                        proxy.Descriptor = descriptor;
                        proxy.Allocation = allocation;
                        // Ownership of the reference moves to the proxy here. Clearing the local
                        // stops the finally block from releasing it. Any exception thrown earlier,
                        // for example by the deserializer, leaves the handle set, and the remote
                        // reference is then released.
                        allocation = null;
                        proxy.Logger = logger;
                        return proxy;
                    }
                    finally
                    {
                        // The handle is non-null only if the proxy never received it. That happens
                        // when the deserializer throws or when the Descriptor or Allocation
                        // assignment throws.
                        if (allocation != null)
                        {
                            descriptor.Context.ReleaseRemoteObject(allocation.GetValueOrDefault());
                        }
                    }
                });
            }

            return this;
        }

        /// <summary>
        /// A method for execution on the remote proxy that invokes an method on target local object.
        /// </summary>
        /// <param name="methodId">The id of the registered method.</param>
        /// <param name="invokeRemote">
        /// The method to invoke when remotely executing the registered method on the local <see
        /// cref="TInterface"/> object.
        /// </param>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Method(MethodId methodId, MethodHandler invokeRemote)
        {
            // The target is read from the front of the request before the handler runs. The caller
            // must write the object reference first, and the handler reads only the arguments that
            // follow it.
            _logic.RegisterMethod(methodId, async (request, response, _) =>
            {
                var target = request.ReadLocalReference<TInterface>();
                await invokeRemote(target, request, response).ConfigureAwait(false);
            });

            return this;
        }

        /// <summary>
        /// A method for execution on the remote proxy that invokes an method on target local object.
        /// </summary>
        /// <param name="methodId">The id of the registered method.</param>
        /// <param name="invokeRemote">
        /// The method to invoke when remotely executing the registered method on the local <see
        /// cref="TInterface"/> object.
        /// </param>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Method(
            MethodId methodId,
            MethodHandlerWithCancellationToken invokeRemote)
        {
            // This works the same way as the overload above, except that the per-invocation
            // cancellation token is passed through to the handler.
            _logic.RegisterMethod(methodId, async (request, response, cancellationToken) =>
            {
                var target = request.ReadLocalReference<TInterface>();
                await invokeRemote(target, request, response, cancellationToken).ConfigureAwait(false);
            });

            return this;
        }

        /// <summary>
        /// Configures an event that is remoted from a local object to the remote object. When the local <see
        /// cref="TInterface"/> object triggers the event the accompanying <see cref="TRemote"/> object's event
        /// handlers will be executed.
        /// </summary>
        /// <param name="eventInvocationMethodId">
        /// The id of the method used to implement triggering the <see cref="TRemote"/> object's event handlers.
        /// </param>
        /// <param name="register">A method for registering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="unregister">A method for unregistering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="field">
        /// A method for retrieving the <see cref="EventHandler"/> from the <see cref="TRemote"/> object.
        /// </param>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Event(
            MethodId eventInvocationMethodId,
            EventRegister<AsyncEventArgs> register,
            EventRegister<AsyncEventArgs> unregister,
            EventField<AsyncEventArgs> field)
        {
            // This runs for each local object of this type when the context initializes it. Each
            // object gets its own handler instance, which forwards its event to the proxy.
            _logic.RegisterInitialization<TInterface>((context, target) =>
            {
                EventHandler<AsyncEventArgs> handler = (_, e) =>
                {
                    // The handler itself returns synchronously. The remote call is attached to the
                    // event args, so a raiser that awaits the args' tasks waits for the proxy's
                    // handlers to finish, and it sees any failure of the call.
                    e.AddAwaitedTask(ForwardEventAsync());
                    return;

                    async Task ForwardEventAsync()
                    {
                        using var call = context.InitializeMethodCall(eventInvocationMethodId);
                        // The object reference must be written before any event data. The
                        // receiving method reads the proxy reference first.
                        call.Request.WriteReference(target);
                        // The response is discarded. This event form sends nothing back, so only
                        // completion or failure of the call matters.
                        _ = await call.CallAsync().ConfigureAwait(false);
                    }
                };

                register(target, handler);
                // Unregistration uses the same handler instance that was registered. Removing a
                // new delegate instead would leave the original subscription in place.
                context.RegisterUninitialization(() => unregister(target, handler));
            });

            _logic.RegisterMethod(eventInvocationMethodId, async (request, response, _) =>
            {
                var target = await request.ReadReferenceAsync<TRemote>().ConfigureAwait(false);
                // This event carries no data over the wire. The proxy's handlers always receive a
                // new AsyncEventArgs, never the owning side's instance.
                await field(target).InvokeAsync(target, new AsyncEventArgs()).ConfigureAwait(false);
            });

            return this;
        }

        /// <summary>
        /// Configures an event that is remoted from a local object to the remote object. When the local <see
        /// cref="TInterface"/> object triggers the event the accompanying <see cref="TRemote"/> object's event
        /// handlers will be executed with the provided <typeparamref name="TEventArgs"/> object.
        /// </summary>
        /// <param name="eventInvocationMethodId">
        /// The id of the method used to implement triggering the <see cref="TRemote"/> object's event handlers.
        /// </param>
        /// <param name="register">A method for registering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="unregister">A method for unregistering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="field">
        /// A method for retrieving the <see cref="EventHandler"/> from the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="serializer">
        /// A method for serializing the <typeparamref name="TEventArgs"/> object to send to the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="deserializer">
        /// A method for deserializing the <typeparamref name="TEventArgs"/> object received by the <see
        /// cref="TRemote"/> object.
        /// </param>
        /// <typeparam name="TEventArgs">
        /// The <see cref="AsyncEventArgs"/> concrete object used by the <see cref="TInterface"/>.
        /// </typeparam>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Event<TEventArgs>(
            MethodId eventInvocationMethodId,
            EventRegister<TEventArgs> register,
            EventRegister<TEventArgs> unregister,
            EventField<TEventArgs> field,
            EventArgsSerializer<TEventArgs> serializer,
            EventArgsDeserializer<TEventArgs> deserializer)
            where TEventArgs : AsyncEventArgs
        {
            _logic.RegisterInitialization<TInterface>((context, target) =>
            {
                EventHandler<TEventArgs> handler = (_, e) =>
                {
                    e.AddAwaitedTask(ForwardEventAsync());
                    return;

                    async Task ForwardEventAsync()
                    {
                        using var call = context.InitializeMethodCall(eventInvocationMethodId);
                        call.Request.WriteReference(target);
                        // The event data is written after the target reference. The deserializer
                        // on the other side must read exactly what this serializer writes, in the
                        // same order.
                        serializer(call.Request, e);
                        _ = await call.CallAsync().ConfigureAwait(false);
                    }
                };

                register(target, handler);
                context.RegisterUninitialization(() => unregister(target, handler));
            });

            _logic.RegisterMethod(eventInvocationMethodId, async (request, response, _) =>
            {
                var target = await request.ReadReferenceAsync<TRemote>().ConfigureAwait(false);
                // The arguments are read after the proxy reference, which mirrors the write order
                // in the forwarding handler.
                var eventArgs = await deserializer(request).ConfigureAwait(false);
                await field(target).InvokeAsync(target, eventArgs).ConfigureAwait(false);
            });

            return this;
        }

        /// <summary>
        /// Configures an event that is remoted from a local object to the remote object. When the local <see
        /// cref="TInterface"/> object triggers the event the accompanying <see cref="TRemote"/> object's event
        /// handlers will be executed with the provided <typeparamref name="TEventArgs"/> object.
        /// </summary>
        /// <param name="eventInvocationMethodId">
        /// The id of the method used to implement triggering the <see cref="TRemote"/> object's event handlers.
        /// </param>
        /// <param name="register">A method for registering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="unregister">A method for unregistering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="field">
        /// A method for retrieving the <see cref="EventHandler"/> from the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="serializer">
        /// A method for serializing the <typeparamref name="TEventArgs"/> object to send to the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="deserializer">
        /// A method for deserializing the <typeparamref name="TEventArgs"/> object received by the <see
        /// cref="TRemote"/> object.
        /// </param>
        /// <param name="stateModifier">
        /// A method for modifying the <typeparamref name="TEventArgs"/> object state. Allows for implementing any
        /// custom semantics or additional operations.
        /// </param>
        /// <typeparam name="TEventArgs">
        /// The <see cref="AsyncEventArgs"/> concrete object used by the <see cref="TInterface"/>.
        /// </typeparam>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Event<TEventArgs>(
            MethodId eventInvocationMethodId,
            EventRegister<TEventArgs> register,
            EventRegister<TEventArgs> unregister,
            EventField<TEventArgs> field,
            EventArgsSerializer<TEventArgs> serializer,
            EventArgsDeserializer<TEventArgs> deserializer,
            EventStateModifier<TEventArgs> stateModifier)
            where TEventArgs : AsyncEventArgs
        {
            _logic.RegisterInitialization<TInterface>((context, target) =>
            {
                EventHandler<TEventArgs> handler = (_, e) =>
                {
                    e.AddAwaitedTask(ForwardEventAsync());
                    return;

                    async Task ForwardEventAsync()
                    {
                        using var call = context.InitializeMethodCall(eventInvocationMethodId);
                        call.Request.WriteReference(target);
                        // This forwarding step is identical to the overload without a state
                        // modifier. The modifier acts only on the receiving side.
                        serializer(call.Request, e);
                        _ = await call.CallAsync().ConfigureAwait(false);
                    }
                };

                register(target, handler);
                context.RegisterUninitialization(() => unregister(target, handler));
            });

            _logic.RegisterMethod(eventInvocationMethodId, async (request, response, _) =>
            {
                var target = await request.ReadReferenceAsync<TRemote>().ConfigureAwait(false);
                var eventArgs = await deserializer(request).ConfigureAwait(false);
                // The modifier runs after deserialization and before any proxy handler sees the
                // args. Because it gets the same request reader, it can only read data written
                // after the serializer's output.
                stateModifier(request, target, eventArgs);
                await field(target).InvokeAsync(target, eventArgs).ConfigureAwait(false);
            });

            return this;
        }

        /// <summary>
        /// Configures an event that is remoted from a local object to the remote object. When the local <see
        /// cref="TInterface"/> object triggers the event the accompanying <see cref="TRemote"/> object's event
        /// handlers will be executed with the provided <typeparamref name="TEventArgs"/> object.
        /// </summary>
        /// <param name="eventInvocationMethodId">
        /// The id of the method used to implement triggering the <see cref="TRemote"/> object's event handlers.
        /// </param>
        /// <param name="register">A method for registering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="unregister">A method for unregistering an event hander on the <see cref="TInterface"/> object.</param>
        /// <param name="field">
        /// A method for retrieving the <see cref="EventHandler"/> from the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="serializer">
        /// A method for serializing the <typeparamref name="TEventArgs"/> object to send to the <see cref="TRemote"/> object.
        /// </param>
        /// <param name="deserializer">
        /// A method for deserializing the <typeparamref name="TEventArgs"/> object received by the <see
        /// cref="TRemote"/> object.
        /// </param>
        /// <param name="responseSerializer">
        /// A method for serializing the <typeparamref name="TEventArgs"/> object on the <see cref="TRemote"/> to send
        /// back to the corresponding <see cref="TInterface"/> object. Useful for configuring a two-way event passing
        /// where the attached event handlers on the <see cref="TRemote"/> object modify the <typeparamref
        /// name="TEventArgs"/> object that is remoted back to the <see cref="TInterface"/> object.
        /// </param>
        /// <param name="responseHandler">
        /// A methdo for handing the response from the corresponding remote call back on the local <see
        /// cref="TInterface"/> object.
        /// </param>
        /// <typeparam name="TEventArgs">
        /// The <see cref="AsyncEventArgs"/> concrete object used by the <see cref="TInterface"/>.
        /// </typeparam>
        /// <returns>The updated logic configurator.</returns>
        public RemoteLogicConfigurator<TInterface, TRemote> Event<TEventArgs>(
            MethodId eventInvocationMethodId,
            EventRegister<TEventArgs> register,
            EventRegister<TEventArgs> unregister,
            EventField<TEventArgs> field,
            EventArgsSerializer<TEventArgs> serializer,
            EventArgsDeserializer<TEventArgs> deserializer,
            EventArgsResponseSerializer<TEventArgs> responseSerializer,
            EventArgsResponseHandler<TEventArgs> responseHandler)
            where TEventArgs : AsyncEventArgs
        {
            _logic.RegisterInitialization<TInterface>((context, target) =>
            {
                EventHandler<TEventArgs> handler = (_, e) =>
                {
                    e.AddAwaitedTask(ForwardEventAsync());
                    return;

                    async Task ForwardEventAsync()
                    {
                        using var call = context.InitializeMethodCall(eventInvocationMethodId);
                        call.Request.WriteReference(target);
                        serializer(call.Request, e);
                        // The response is read only after the proxy's handlers have all completed,
                        // so changes those handlers made to the args reach the owning side.
                        var response = await call.CallAsync().ConfigureAwait(false);
                        // The response handler runs inside the task attached to the original args.
                        // A raiser that awaits that task sees the args already updated from the
                        // response.
                        await responseHandler(response, e).ConfigureAwait(false);
                    }
                };

                register(target, handler);
                context.RegisterUninitialization(() => unregister(target, handler));
            });

            _logic.RegisterMethod(eventInvocationMethodId, async (request, response, _) =>
            {
                var target = await request.ReadReferenceAsync<TRemote>().ConfigureAwait(false);
                var eventArgs = await deserializer(request).ConfigureAwait(false);
                // The handlers are awaited before the response is written. This lets changes they
                // make to the args be serialized back. A handler that throws means no response
                // data is written.
                await field(target).InvokeAsync(target, eventArgs).ConfigureAwait(false);
                // The responseSerializer output must match what the responseHandler on the owning
                // side reads.
                responseSerializer(response, eventArgs);
            });

            return this;
        }

        /// <summary>
        /// A delegate for creating a factory method for for instantiating a <see cref="RemoteProxy{TInterface}"/>.
        /// </summary>
        /// <param name="response">The response reader.</param>
        /// <param name="target">The local object used to serialize and transmit information to the remote proxy.</param>
        public delegate void FactorySerializer(RemoteBinaryWriter response, TInterface target);

        /// <summary>
        /// A delegate for creating a factory method that instantiates a <see cref="RemoteProxy{TInterface}"/> object.
        /// </summary>
        /// <param name="response">The response reader.</param>
        /// <returns>A remote proxy.</returns>
        public delegate Task<TRemote> FactoryDeserializer(RemoteBinaryReader response);

        /// <summary>
        /// A delegate for creating a handler for received remote method requests and remotely invoking local methods on
        /// the local object.
        /// </summary>
        /// <param name="target">
        /// The local object to invoke a method on. This object is used when executing the remote method.
        /// </param>
        /// <param name="request">The request reader.</param>
        /// <param name="response">The response writer.</param>
        public delegate Task MethodHandler(TInterface target, RemoteBinaryReader request, RemoteBinaryWriter response);

        /// <summary>
        /// A delegate for creating a handler for received remote method requests and remotely invoking local methods on
        /// the local object.
        /// </summary>
        /// <param name="target">
        /// The local object to invoke a method on. This object is used when executing the remote method.
        /// </param>
        /// <param name="request">The request reader.</param>
        /// <param name="response">The response writer.</param>
        /// <param name="cancellationToken">The cancellation token associated with the given invocation.</param>
        public delegate Task MethodHandlerWithCancellationToken(
            TInterface target,
            RemoteBinaryReader request,
            RemoteBinaryWriter response,
            CancellationToken cancellationToken);

        /// <summary>
        /// A delegate a method that can optionally modify the state of <see cref="TEventArgs"/> after being
        /// deserialized.
        /// </summary>
        /// <param name="request">The message stream associated with the initial request.</param>
        /// <param name="target">The proxy object for which the event was triggered.</param>
        /// <param name="args">The deserialized <see cref="TEventArgs"/> object.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> used by the proxy object.</typeparam>
        public delegate void EventStateModifier<TEventArgs>(
            RemoteBinaryReader request,
            TRemote target,
            TEventArgs args);

        /// <summary>
        /// A delegate defining the registration or unregistration semantics for subscribing to an event via the remote
        /// logic configurator fluent API
        /// </summary>
        /// <param name="target">The object that has the target event.</param>
        /// <param name="handler">The event handler.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        public delegate void EventRegister<TEventArgs>(TInterface target, EventHandler<TEventArgs> handler);

        /// <summary>
        /// A delegate defining how to access the event from the target.
        /// </summary>
        /// <param name="target">The object that has the target event.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        /// <returns>An event fn which the the remote proxy can use to trigger the event.</returns>
        public delegate EventHandler<TEventArgs> EventField<TEventArgs>(TRemote target);

        /// <summary>
        /// A delegate defining how to serialize the event message to send to the remote proxy.
        /// </summary>
        /// <param name="request">The message stream associated with the initial request.</param>
        /// <param name="args">The <see cref="AsyncEventArgs"/> from the fired event.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        public delegate void EventArgsSerializer<TEventArgs>(RemoteBinaryWriter request, TEventArgs args);

        /// <summary>
        /// A delegate defining how to deserialize the event message sent from the remote proxy.
        /// </summary>
        /// <param name="request">The message stream associated with the initial request.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        public delegate Task<TEventArgs> EventArgsDeserializer<TEventArgs>(RemoteBinaryReader request);

        /// <summary>
        /// A delegate defining how to decerialize the event message received from the remote proxy and how to take
        /// further action on the <see cref="AsyncEventArgs"/> using any information passed back from the remote
        /// proxy.
        /// </summary>
        /// <param name="response">The message stream associated with the response to the initial request.</param>
        /// <param name="args">The <see cref="AsyncEventArgs"/> from the fired event.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        public delegate Task EventArgsResponseHandler<TEventArgs>(RemoteBinaryReader response, TEventArgs args);

        /// <summary>
        /// A delegate defining how to decerialize the event message ot send back from the remote proxy and how to take
        /// further action on the <see cref="AsyncEventArgs"/> using any information passed back from the remote
        /// proxy.
        /// </summary>
        /// <param name="response">The message stream associated with the response to the initial request.</param>
        /// <param name="args">The <see cref="AsyncEventArgs"/> from the fired event.</param>
        /// <typeparam name="TEventArgs">The <see cref="AsyncEventArgs"/> for the given target object.</typeparam>
        public delegate void EventArgsResponseSerializer<TEventArgs>(RemoteBinaryWriter response, TEventArgs args);
    }
}
