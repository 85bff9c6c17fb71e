using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Eltador
{
    /// <summary>
    /// <para>Allows a strong event subscription to be used as a weak reference.</para>
    /// <para>This version allows you to specify an <see cref="IDisposable" /> object lifetime for the garbage collection.</para>
    /// </summary>
    public static class WeakEventHandler
    {
        /// <summary>
        /// Some events just come from misbehaving code and there isn't anything you can do about them.
        /// One is the finalizer issues which occur during unsubscription. This handler allows you to
        /// scoop up and deal with any finalizer unsubscription exceptions which occur (for debugging mostly!) 
        /// rather than them being squashed by the global handlers.
        /// </summary>
        public static event EventHandler<UnhandledExceptionEventArgs>? FinalizerUnsubscribeException;

        /// <summary>
        /// Builds a weak event handler pairing.
        /// </summary>
        /// <typeparam name="TArgs">The type of the t arguments.</typeparam>
        /// <param name="handler">The handler.</param>
        /// <param name="lifetime">The subscription lifetime.</param>
        /// <param name="unsubscribe">The unsubscribe.</param>
        /// <returns>EventHandler&lt;TArgs&gt;.</returns>
        public static EventHandler<TArgs> Build<TArgs>(EventHandler<TArgs> handler, IWeakSubscriptionLifetime lifetime, Action<EventHandler<TArgs>> unsubscribe)
            where TArgs : EventArgs
        {
            // The cast to object selects the general overload instead of recursing.
            return Build(handler, (object)lifetime, unsubscribe);
        }

        /// <summary>
        /// Builds a weak event handler pairing.
        /// </summary>
        /// <typeparam name="TArgs">The type of the t arguments.</typeparam>
        /// <param name="handler">The handler.</param>
        /// <param name="lifetime">The subscription lifetime.</param>
        /// <param name="unsubscribe">The unsubscribe.</param>
        /// <returns>EventHandler&lt;TArgs&gt;.</returns>
        /// <exception cref="ApplicationException">Internal error: subscription collection failed, yet the collection is still active</exception>
        public static EventHandler<TArgs> Build<TArgs>(EventHandler<TArgs> handler, object lifetime, Action<EventHandler<TArgs>> unsubscribe)
            where TArgs : EventArgs
        {
            // Retry loop. A collection found in the table may be terminated before Subscribe takes
            // its lock. In that case the lifetime's entry has been removed, so the next GetValue
            // creates a fresh collection.
            SubscriptionCollection? previous = null;

            while (true)
            {
                // GetValue is atomic, so there is one collection per lifetime. The table keeps the
                // collection alive only while lifetime is alive. A value that refers to its key,
                // as through the Terminated subscription, does not keep the key alive.
                var current =
                    SubscriptionCollections.GetValue(
                        lifetime,
                        l => new SubscriptionCollection(l));

                // Getting the same terminated collection again means its table entry was not
                // removed. Throwing here stops an endless loop.
                if (ReferenceEquals(current, previous))
                    throw new ApplicationException($"Internal error: subscription collection failed, yet the collection is still active");
                previous = current;

                // Null means this collection was terminated; loop and use a fresh one. A lifetime
                // that has already been disposed therefore accepts new subscriptions with a new
                // collection.
                var result = current.Subscribe(handler, unsubscribe);
                if (result != null)
                    return result;
            }
        }

        /// <summary>
        /// Builds a weak event handler pairing. In this case, for the weak EventArgs event (no TArgs so, pretty limited use... fine for prototyping and debug).
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="lifetime">The subscription lifetime.</param>
        /// <param name="unsubscribe">The unsubscribe.</param>
        public static EventHandler Build(EventHandler handler, IWeakSubscriptionLifetime lifetime, Action<EventHandler> unsubscribe)
        {
            return Build(handler, (object)lifetime, unsubscribe);
        }

        /// <summary>
        /// Builds a weak event handler pairing. In this case, for the weak EventArgs event (no TArgs so, pretty limited use... fine for prototyping and debug).
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="lifetime">The subscription lifetime.</param>
        /// <param name="unsubscribe">The unsubscribe.</param>
        public static EventHandler Build(EventHandler handler, object lifetime, Action<EventHandler> unsubscribe)
        {
            // Captured by the lambda, so unsubscribe receives the outer EventHandler that the
            // caller attached, not the inner EventHandler<EventArgs>.
            EventHandler? weakHandler = null;
            weakHandler = new EventHandler(
                Build<EventArgs>(handler.Invoke, lifetime, h => unsubscribe(weakHandler)).Invoke);
            return weakHandler;
        }

        /// <summary>
        /// Hacky way to force the garbage collection of any unreferenced event handler delegates. .NET does deal with these but somewhat unpredictably.
        /// </summary>
        public static void GarbageCollectUnreferencedHandlers()
        {
            // resist the urge to remove these garbage collect calls - they'll almost certainly then break one of the unit tests.
            GC.Collect();
            // The first Collect queues finalizers for unreachable subscription collections.
            // Waiting lets them unsubscribe, and the second Collect reclaims what they released.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// The subscription collections
        /// </summary>
        private static readonly ConditionalWeakTable<object, SubscriptionCollection>
            SubscriptionCollections = [];

        /// <summary>
        /// Class SubscriptionCollection.
        /// </summary>
        private sealed class SubscriptionCollection
        {
            /// <summary>
            /// The subscription lifetime
            /// </summary>
            private readonly IWeakSubscriptionLifetime? _subscriptionLifetime;

            /// <summary>
            /// The terminated
            /// </summary>
            private bool _terminated;

            /// <summary>
            /// The subscriptions
            /// </summary>
            private readonly List<IDisposable> _subscriptions = [];

            /// <summary>
            /// <para>The stored delegates.</para>
            /// <para>A list is used because the delegates should almost never be identical. This method, therefore, is faster than a dictionary
            /// when we're dealing with a small number (millions) of weak subscriptions.</para>
            /// <para>In the very unlikely event (impossible?) that we do end up doing some kind of massively-high-speed garbage collection of weak subscriptions,
            /// this method will degrade in performance over other methods (O(n) vs O(log(n))).</para>
            /// </summary>
            private readonly List<Delegate> _delegates = [];

            /// <summary>
            /// Initializes a new instance of the <see cref="SubscriptionCollection" /> class.
            /// </summary>
            /// <param name="lifetime">The lifetime.</param>
            public SubscriptionCollection(object lifetime)
            {
                // Any object can serve as a lifetime. Only an IWeakSubscriptionLifetime ends the
                // subscriptions explicitly; otherwise they end in the finalizer after the lifetime
                // becomes unreachable.
                _subscriptionLifetime = lifetime as IWeakSubscriptionLifetime;
                if (_subscriptionLifetime != null)
                {
                    // This gives the lifetime a strong reference to the collection. That is
                    // harmless because the table already keeps the collection alive for exactly
                    // that long.
                    _subscriptionLifetime.Terminated += OnLifetimeTerminated;
                }
            }

            /// <summary>
            /// Subscribes the specified handler.
            /// </summary>
            /// <typeparam name="TArgs">The type of the t arguments.</typeparam>
            /// <param name="handler">The handler.</param>
            /// <param name="unsubscribe">The unsubscribe.</param>
            public EventHandler<TArgs> Subscribe<TArgs>(EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unsubscribe)
                where TArgs : EventArgs
            {
                // The lock is shared with termination, so no subscription is added after teardown.
                lock (_subscriptions)
                {
                    // Null tells Build to retry with a new collection.
                    if (_terminated)
                        return null;

                    // WeakSubscription holds handler and unsubscribe only weakly.
                    var subscription = new WeakSubscription<TArgs>(handler, unsubscribe);
                    _subscriptions.Add(subscription);
                    // These strong references keep both delegates alive exactly as long as this
                    // collection. That matters when a delegate is created at the call site, such
                    // as handler.Invoke; without them it would be collected at once.
                    _delegates.Add(handler);
                    _delegates.Add(unsubscribe);
                    // This is the delegate to attach to the source. The source keeps the
                    // WeakSubscription alive, but not the handler.
                    return subscription.Handler;
                }
            }

            /// <summary>
            /// Called when [lifetime terminated].
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
            private void OnLifetimeTerminated(object sender, EventArgs e)
            {
                // The entry is removed under the same lock that Subscribe takes, so a later Build
                // creates a new collection.
                lock (_subscriptions)
                {
                    // Removal is optional here, as the moment this collection no longer has subscriptions in it the
                    // original lifetime will be GC'd and dissapear anyway! It only asserts you're serious :)
                    SubscriptionCollections.Remove(_subscriptionLifetime);
                    // Set before Dispose, so a Subscribe waiting on the lock returns null.
                    _terminated = true;
                    // An AggregateException from Dispose propagates out of the Terminated event to
                    // whoever disposed the lifetime.
                    Dispose();
                }
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="SubscriptionCollection" /> class.
            /// </summary>
            ~SubscriptionCollection()
            {
                // This runs only after both the lifetime and this collection are unreachable. It
                // then unsubscribes from each source.
                try
                {
                    Dispose();
                }
                catch (AggregateException ex) when (WeakEventHandler.FinalizerUnsubscribeException is var handler && handler != null)
                {
                    // _subscriptionLifetime is null for plain-object lifetimes, so the sender can
                    // be null. With no listener, the filter fails and the exception leaves the
                    // finalizer, which ends the process under .NET.
                    handler(_subscriptionLifetime, new UnhandledExceptionEventArgs(ex, false));
                }
            }

            /// <summary>
            /// Performs the actual disposal.
            /// </summary>
            private void Dispose()
            {
                // Prevents a second pass from the finalizer after an explicit termination.
                GC.SuppressFinalize(this);

                if (_subscriptionLifetime != null)
                {
                    // Detaching removes the lifetime's reference to this collection.
                    _subscriptionLifetime.Terminated -= OnLifetimeTerminated;
                }

                List<Exception>? disposeFaults = null;
                // Every subscription is disposed even if an earlier one throws. The faults are
                // thrown together at the end.
                foreach (IDisposable subscription in _subscriptions)
                {
                    try
                    {
                        subscription.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Records which unsubscribe delegate failed, using
                        // WeakSubscription.ToString.
                        ex.Data["Subscription"] = subscription.ToString();
                        (disposeFaults ??= []).Add(ex);
                    }
                }
                _subscriptions.Clear();

                // because the list stays alive, we need to clear this also to remove dangling references.
                _delegates.Clear();

                if (disposeFaults != null)
                {
                    // Thrown only after both lists are cleared, so a failure leaves no
                    // subscriptions behind to retry.
                    throw new AggregateException("One or more unsubscription handlers threw an exception.", disposeFaults);
                }
            }

            /// <summary>
            /// Class WeakSubscription.
            /// Implements the <see cref="IDisposable" />.
            /// </summary>
            /// <typeparam name="TArgs">The type of the t arguments.</typeparam>
            /// <seealso cref="IDisposable" />
            private sealed class WeakSubscription<TArgs> : IDisposable
                where TArgs : EventArgs
            {
                /// <summary>
                /// Gets the unsubscribe action.
                /// </summary>
                /// <value>The unsubscribe action.</value>
                private Action<EventHandler<TArgs>>? UnsubscribeAction => _unsubscribeWeakRef.IsAllocated ? (Action<EventHandler<TArgs>>)_unsubscribeWeakRef.Target : null;

                /// <summary>
                /// The unsubscribe weak reference
                /// </summary>
                private GCHandle _unsubscribeWeakRef;

                /// <summary>
                /// The handler weak reference
                /// </summary>
                private GCHandle _handlerWeakRef;

                /// <summary>
                /// The dispose lock
                /// </summary>
                private readonly Lock _disposeLock = new();

                /// <summary>
                /// Initializes a new instance of the <see cref="WeakSubscription{TArgs}" /> class.
                /// </summary>
                /// <param name="handler">The handler.</param>
                /// <param name="unsubscribe">The unsubscribe.</param>
                public WeakSubscription(EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unsubscribe)
                {
                    // A weak handle is cleared once the handler is collected. The collection's
                    // _delegates list keeps the handler alive until teardown.
                    _handlerWeakRef = GCHandle.Alloc(handler, GCHandleType.Weak);

                    // Track resurrection trackes finalization, which is important - we really need to know when this
                    // object is officially GC'd, not when it was going to be GC'd once some magical bit of code let go
                    // of it!
                    _unsubscribeWeakRef = GCHandle.Alloc(unsubscribe, GCHandleType.WeakTrackResurrection);
                    
                    // A race was seen on this during live testing. The lock is necessary since the underlying unsubscription
                    // delegate will get GC'd before the event handler itself - this was previously a race condition during finalization, 
                    // where the underlying event handler might be removed and not this Handler (causing the in-test exception to go away, 
                    // because it was happening during finalization, obviously).
                    // This should not ever deadlock.
                }

                /// <summary>
                /// Handles the call from the weak event using the priv
                /// </summary>
                /// <param name="sender">The sender.</param>
                /// <param name="e">The <typeparamref name="TArgs" /> instance containing the event data.</param>
                [System.Diagnostics.DebuggerNonUserCode]
                public void Handler(object sender, TArgs e)
                {
                    // capture the strong reference, but allow GC to detect a soft leak and remove the class if there is no reference left
                    EventHandler<TArgs>? handler = null;

                    // Shares the lock with Dispose, so Target is never read while the handle is
                    // being freed.
                    using (_disposeLock.EnterScope())
                    {
                        if (_handlerWeakRef.IsAllocated)
                        {
                            // Target is null once the handler has been collected.
                            handler = (EventHandler<TArgs>)_handlerWeakRef.Target;
                        }
                    }

                    // Invoked outside the lock, so user code never runs while _disposeLock is
                    // held.
                    handler?.Invoke(sender, e);
                }

                /// <summary>
                /// Performs the actual disposal.
                /// </summary>
                public void Dispose()
                {
                    using (_disposeLock.EnterScope())
                    {
                        // Read before Free, because UnsubscribeAction returns null once the handle
                        // is freed.
                        var unsubscribeAction = UnsubscribeAction;
                        _unsubscribeWeakRef.Free();

                        // Delegate equality compares target and method, so this new Handler
                        // delegate equals the one Build returned. If the unsubscribe delegate was
                        // already collected, the source keeps Handler, and Handler forwards
                        // nothing after the handle below is freed.
                        unsubscribeAction?.Invoke(Handler);

                        // After this, Handler sees an unallocated handle and forwards nothing.
                        _handlerWeakRef.Free();
                    }
                }

                /// <summary>
                /// Returns a <see cref="System.String" /> that represents this instance.
                /// </summary>
                /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
                public override string ToString()
                {
                    // After Dispose this shows the freed text.
                    return
                        "Unsubscribe = " + (UnsubscribeAction?.ToString() ?? "<Freed unsubscribe method>");
                }
            }
        }
    }
}
