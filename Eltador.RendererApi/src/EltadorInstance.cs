/*
 * Manages one native Eltador renderer instance through a STOPPED, STARTING, RUNNING and
 * STOP_REQUESTED lifecycle, with status changes guarded by a single status lock. Start creates the
 * close, renderer-error and notification callbacks and runs a start function that either
 * initializes the engine from a plugin or adopts an existing native pointer. Code that wants to
 * call the engine opens an API scope, which takes a counted handle to the instance. Stop waits
 * until every handle has been released, then uninitializes the engine, signals that the library is
 * no longer needed, and resets the instance so it can be started again. Library load and unload
 * are signalled through OnLibraryUsageChanged, whose subscriber supplies the library file path.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Eltador.RendererApi
{
    /// <summary>
    /// The native pointer is only handed out through handles created while RUNNING, so Stop can
    /// wait for all users to let go before tearing the engine down.
    /// </summary>
    public class EltadorInstance : IEltadorInstance
    {
        private readonly IRendererLogger _logger;
        private readonly IEltadorApiNative _api;

        public IStartupParameters StartupParameters { get; private set; }

        /// <summary>
        /// Guarded by _statusLock. Start moves STOPPED to STARTING and then to RUNNING. Stop moves
        /// RUNNING to STOP_REQUESTED. ResetInstance or a failed start moves it back to STOPPED.
        /// </summary>
        private EltadorInstanceStatus _status;

        /// <summary>
        /// Assigned only after the status is RUNNING and zeroed in ResetInstance, both under
        /// _instanceLock rather than _statusLock.
        /// </summary>
        public IntPtr Instance { get; protected set; }

        protected readonly object _statusLock = new object();
        protected readonly object _instanceLock = new object();

        /// <summary>
        /// These delegate fields are built by Start, passed to native initialization and the
        /// registration calls, and set to null by ResetInstance. AttachToExistingInstance hands
        /// _onClose and _onRendererError to the caller.
        /// </summary>
        protected EltadorAPI.EltadorCallbackProc _onClose;
        private EltadorAPI.EltadorCallbackProcHmdUsage _onHmdUsage;
        private EltadorAPI.EltadorCallbackRayTracedSunShadowsStatusChange _onRayTracedSunShadowsStatusChange;
        protected EltadorAPI.EltadorCallbackProcRendererError _onRendererError;

        /// <summary>
        /// Outstanding handles from RequestApiHandle, guarded by _statusLock. The event is reset
        /// when a handle is added and set again when the list becomes empty. Stop blocks on it.
        /// </summary>
        private readonly List<EltadorApiHandle> _apiHandles = new List<EltadorApiHandle>();
        private readonly ManualResetEvent _emptyApiHandlesEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set once a start has ended; after a success, only once EltadorStarted handlers have run.
        /// A clean close reported during STARTING waits on it, and stops the engine only if the
        /// start succeeded.
        /// </summary>
        private readonly ManualResetEvent _startedEvent = new ManualResetEvent(false);
        /// <summary>
        /// When true, Stop skips Eltador_Uninitialize because this object did not create the
        /// native instance. It is only assigned after Start has returned.
        /// </summary>
        private bool _externalInstance;

        /// <summary>
        /// Reset at the beginning of every Start and set only by MarkAsCrashed. Stop reads a
        /// snapshot of it to decide whether to call Eltador_Uninitialize.
        /// </summary>
        private bool _didEltadorCrash;
        /// <summary>
        /// Set by MarkAsCrashed, or by the close callback when the engine exits with a non-zero
        /// code after starting. ShouldShowCrashWindow reads and clears it.
        /// </summary>
        private bool _showCrashWindow;

        /// <summary>
        /// Construction starts nothing; the instance stays STOPPED with no native pointer until a
        /// Start overload succeeds.
        /// </summary>
        public EltadorInstance(IEltadorApiNative api, IRendererLogger logger)
        {
            _logger = logger;
            _api = api;
        }

        /// <summary>
        /// Uses WRAPPED as the window mode. Returns false without doing anything if the instance is
        /// not STOPPED.
        /// </summary>
        public virtual bool Start(IStartupParameters startupParameters)
        {
            return Start(startupParameters, WindowMode.WRAPPED);
        }

        protected bool Start(IStartupParameters startupParameters, WindowMode windowMode)
        {
            // The lambda runs inside the core Start overload, after the status is STARTING and the
            // callback fields have been assigned.
            return Start(startupParameters, () =>
                {
                    // Raises OnLibraryUsageChanged with true; the subscriber fills in the library
                    // path that the working directory is derived from.
                    string libPath = LoadLibrary();
                    try
                    {
                        // When SetWorkingDirectory is off, null is passed as the working directory
                        // instead of the library's folder.
                        string workingDirectory = StartupParameters.SetWorkingDirectory
                                                  ? Path.GetDirectoryName(libPath)
                                                  : null;
                        // _onClose and _onRendererError are read here, when the lambda executes,
                        // so native code receives the delegates the core Start overload has just
                        // built.
                        var result = _api.Eltador_Initialize_From_Plugin(workingDirectory, out IntPtr instance,
                                                                         _onClose, _onRendererError,
                                                                         StartupParameters.Standalone,
                                                                         StartupParameters.EnableRpc,
                                                                         windowMode,
                                                                         StartupParameters.PreInitCommands.ToArray(),
                                                                         StartupParameters.PreInitCommands.Count);

                        // This temporary handle is never added to _apiHandles. Disposing it still
                        // calls ReleaseApiHandle, which sets the empty-handles event if the list
                        // is empty.
                        using (EltadorApiHandle apiHandle = new EltadorApiHandle(this, instance, _api))
                        {
                            // Only logs a warning with the native error text; failure is decided
                            // afterwards by the core Start overload from the returned result.
                            apiHandle.HandleResult(result, nameof(IEltadorApiNative.Eltador_Initialize_From_Plugin));
                        }

                        // The result is returned even when it is an error or CANCELLED, so the
                        // caller can mark a crash or uninitialize the instance.
                        return (result, instance);
                    }
                    catch
                    {
                        // This catch is needed because an exception thrown inside start() escapes
                        // before the core Start overload's inner try, so that catch's
                        // UnloadLibrary would not run.
                        UnloadLibrary();
                        throw;
                    }
                });
        }

        /// <summary>
        /// Adopts a native instance created elsewhere. No library load is signalled, and the
        /// instance's own callbacks are returned so the creator can wire them to the engine.
        /// </summary>
        public void AttachToExistingInstance(IntPtr eltadorNativeInstance,
                                             IStartupParameters startupParameters,
                                             out EltadorAPI.EltadorCallbackProc onClose,
                                             out EltadorAPI.EltadorCallbackProcRendererError onRendererError)
        {
            Start(startupParameters, () => (EltadorResult.OK, eltadorNativeInstance));
            // Assigned after Start returns, even if Start returned false because the instance was
            // not STOPPED. From then on, Stop skips Eltador_Uninitialize.
            _externalInstance = true;

            // These are the delegates Start just built. They are null if Start has never run, and
            // the previous ones if Start refused because the instance was already running.
            onClose = _onClose;
            onRendererError = _onRendererError;
        }

        protected bool Start(IStartupParameters startupParameters, Func<(EltadorResult result, IntPtr eltadorInstance)> start)
        {
            // The default stop action is this object's own Stop. The close callback runs it on the
            // thread pool.
            return Start(startupParameters, start, () => Stop());
        }

        /// <summary>
        /// Core start sequence. It claims the STARTING status, builds the callbacks, runs the start
        /// function, and either reaches RUNNING or rolls back to STOPPED. It returns false when the
        /// instance was not STOPPED or the start was cancelled, and rethrows other failures.
        /// </summary>
        protected bool Start(IStartupParameters startupParameters,
                             Func<(EltadorResult result, IntPtr eltadorInstance)> start,
                             Action stop)
        {
            // The check-and-set happens under one lock, so when two callers race, only one moves
            // STOPPED to STARTING and the other gets false.
            lock (_statusLock)
            {
                if (_status != EltadorInstanceStatus.STOPPED)
                    return false;
                _status = EltadorInstanceStatus.STARTING;
            }

            // A null argument is replaced by a default StartupParameters, so the start lambda can
            // read its properties without a null check.
            StartupParameters = startupParameters ?? new StartupParameters();

            try
            {
                // These locals are captured by the close callback below and read by this method
                // after start() returns. This lets a close that happens during startup change the
                // outcome of the start.
                bool closedInteractivelyDueToCrashOnStartup = false;
                bool startSucceeded = false;
                // The close callback is the engine's exit notification. A non-zero exit during
                // STARTING only flags the start for cancellation. A zero exit during STARTING
                // waits for the start to finish and stops the engine only if it succeeded. After
                // startup, any exit runs the stop action, and a non-zero exit also requests the
                // crash window. For example, code 1 while STARTING returns early, and code 1 while
                // RUNNING sets _showCrashWindow and queues stop.
                _onClose = (returnCode) =>
                {
                    _logger.Log(RendererLogLevel.INFORMATION, $"Eltador exited with return code: {returnCode}");

                    ManualResetEvent wait = null;
                    lock (_statusLock)
                    {
                        if (_status == EltadorInstanceStatus.STARTING)
                        {
                            if (returnCode != 0)
                            {
                                closedInteractivelyDueToCrashOnStartup = true;
                                return;
                            }
                            // The event is taken inside the lock but waited on outside it, because
                            // Start needs _statusLock to reach RUNNING and would deadlock against
                            // a waiter holding it.
                            wait = _startedEvent;
                        }
                    }
                    wait?.WaitOne();
                    // startSucceeded is written before _startedEvent is set, so after the wait it
                    // reliably tells whether the start reached the end.
                    if (wait != null && !startSucceeded)
                        return;

                    if (returnCode != 0)
                    {
                        _showCrashWindow = true;
                    }

                    // Stop runs on the thread pool so the native callback returns without waiting
                    // for handles to be released or for Eltador_Uninitialize.
                    Task.Run(stop);
                };

                _onHmdUsage = (hmdType, activationMode) =>
                              {
                                  OnHmdUsageChanged?.Invoke(this, new HmdUsageChangeEventArgs(hmdType, activationMode));
                              };

                _onRayTracedSunShadowsStatusChange = status =>
                                                      {
                                                          OnRayTracedSunShadowsStatusChanged?.Invoke(this,
                                                                                                     new RayTracedSunShadowsStatusChangeEventArgs(status));
                                                      };

                // The boolean returned to native code is whatever ShouldCloseRenderer the
                // OnRendererError handlers leave in the event args.
                _onRendererError = (state) =>
                                   {
                                       var info = new RendererErrorEventArgs(state, this);
                                       OnRendererError?.Invoke(this, info);
                                       return info.ShouldCloseRenderer;
                                   };

                // Clearing the crash flag and resetting the started event before start() runs
                // ensures that a close reported during this start waits for this start, not a
                // previous one.
                _didEltadorCrash = false;
                _startedEvent.Reset();

                using (_logger.BeginScope("Starting Eltador", "Eltador started"))
                {
                    // start() is called outside the inner try, so exceptions it throws skip the
                    // inner catch and go straight to the outer catch, which sets STOPPED.
                    var (result, eltadorInstance) = start();

                    try
                    {
                        if (EltadorAPI.IsError(result))
                        {
                            // The status never reaches RUNNING on this path. The crash flags stay
                            // set until the next Start, and _showCrashWindow stays set until
                            // ShouldShowCrashWindow reads it.
                            MarkAsCrashed();
                            throw new EltadorInitializationException(result, "Error on Eltador Initialize");
                        }

                        // A cancelled initialization still produced a native instance, so it is
                        // uninitialized here before the callbacks and status are reset.
                        if (result == EltadorResult.CANCELLED)
                        {
                            using (_logger.BeginScope("Uninitializing Eltador", "Finished uninitializing Eltador"))
                            {
                                _api.Eltador_Uninitialize(ref eltadorInstance);
                            }
                            ResetInstance();
                            throw new OperationCanceledException();
                        }
                        else if (closedInteractivelyDueToCrashOnStartup)
                        {
                            ResetInstance();
                            throw new OperationCanceledException();
                        }

                        // Failure to register the notification callbacks is only logged; the start
                        // still succeeds without those events.
                        var hmdUsageRegisterResult = _api.Eltador_RegisterOnHmdUsageChanged(eltadorInstance, _onHmdUsage);
                        if (hmdUsageRegisterResult != EltadorResult.OK)
                        {
                            _logger.Log(RendererLogLevel.ERROR, "EltadorAPI.Eltador_RegisterOnHmdUsageChanged returned " + hmdUsageRegisterResult);
                        }

                        var rayTracedSunShadowRegisterResult = _api.Eltador_RegisterOnRayTracedSunShadowsStatusChange(eltadorInstance,
                                                                                                                      _onRayTracedSunShadowsStatusChange);
                        if (rayTracedSunShadowRegisterResult != EltadorResult.OK)
                        {
                            _logger.Log(RendererLogLevel.ERROR, "EltadorAPI.Eltador_RegisterOnRayTracedSunShadowsStatusChange returned " + rayTracedSunShadowRegisterResult);
                        }

                        // RUNNING is published before Instance is stored. Both are written under
                        // separate locks.
                        lock (_statusLock)
                        {
                            _status = EltadorInstanceStatus.RUNNING;
                        }
                        lock (_instanceLock)
                        {
                            Instance = eltadorInstance;
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure after start() returned signals the library as no longer
                        // needed. A cancel then ends the start with false, while other exceptions
                        // propagate to the outer catch.
                        UnloadLibrary();
                        if (e is OperationCanceledException)
                        {
                            // Silently abort start
                            return false;
                        }

                        // Rethrow the exception
                        throw;
                    }

                    // The handlers run before startSucceeded and _startedEvent are set, so a clean
                    // close reported during startup is held back until they finish.
                    EltadorStarted?.Invoke(this, EventArgs.Empty);
                    startSucceeded = true;
                    _startedEvent.Set();
                }

                return true;
            }
            catch
            {
                // Rolls the status back so a later Start is accepted. The rethrow preserves the
                // original exception.
                lock (_statusLock)
                {
                    _status = EltadorInstanceStatus.STOPPED;
                }
                throw;
            }
            finally
            {
                // Setting the event on every exit path releases a close callback that is waiting,
                // including after a failed or cancelled start.
                _startedEvent.Set();
            }
        }

        /// <summary>
        /// Runs only from RUNNING and is a no-op in any other status, so repeated or concurrent
        /// calls perform the teardown once. It blocks until every API handle has been released.
        /// </summary>
        public void Stop()
        {
            IntPtr instance;
            bool didEltadorCrash;
            lock (_statusLock)
            {
                if (_status != EltadorInstanceStatus.RUNNING)
                {
                    return;
                }

                // STOP_REQUESTED makes RequestApiHandle return null, so no new handles can be
                // taken while Stop waits for the list to drain.
                _status = EltadorInstanceStatus.STOP_REQUESTED;
                didEltadorCrash = _didEltadorCrash;
                instance = Instance;
            }

            // Raised before the wait so handlers can dispose the scopes they hold. Otherwise the
            // wait below would not end.
            EltadorStopRequested?.Invoke(this, EventArgs.Empty);

            // Wait until all handles are released
            _emptyApiHandlesEvent.WaitOne();

            // If an exception has crashed Eltador, don't uninitialize, just reset the plugin
            if (!didEltadorCrash && !_externalInstance)
            {
                using (_logger.BeginScope("Uninitializing Eltador", "Finished uninitializing Eltador"))
                {
                    _api.Eltador_Uninitialize(ref instance);
                }
            }

            // The library is signalled as unused even for an attached instance, whose start
            // signalled no load.
            UnloadLibrary();

            // Returns the status to STOPPED and clears the callbacks before EltadorStopped fires,
            // so a handler can start again.
            ResetInstance();

            // Trigger event notification last, so that plugins may call Start() again from a handler method
            NotifyEventEltadorStopped();
        }

        /// <summary>
        /// Clears per-start state under the locks that guard it. It is used by Stop and by the
        /// start paths that cancel after the engine has returned an instance.
        /// </summary>
        private void ResetInstance()
        {
            lock (_statusLock)
            {
                _status = EltadorInstanceStatus.STOPPED;
                _onClose = null;
                _onHmdUsage = null;
                _onRayTracedSunShadowsStatusChange = null;
                _onRendererError = null;
                StartupParameters = null;
            }
            lock (_instanceLock)
            {
                Instance = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Sets both crash flags. It is called only when initialization returns an error result.
        /// </summary>
        private void MarkAsCrashed()
        {
            _didEltadorCrash = true;
            _showCrashWindow = true;
        }

        /// <summary>
        /// Read-and-clear: returns true once for each time the flag was set, and false on later
        /// calls until something sets it again.
        /// </summary>
        public bool ShouldShowCrashWindow()
        {
            bool showCrashWindow = _showCrashWindow;
            _showCrashWindow = false;
            return showCrashWindow;
        }

        /// <summary>
        /// STARTING and STOP_REQUESTED count as neither running nor stopped, so both properties can
        /// be false at the same time.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_statusLock)
                {
                    return _status == EltadorInstanceStatus.RUNNING;
                }
            }
        }

        public bool IsStopped
        {
            get
            {
                lock (_statusLock)
                {
                    return _status == EltadorInstanceStatus.STOPPED;
                }
            }
        }

        public event EventHandler EltadorStarted;
        public event EventHandler EltadorStopped;
        public event EventHandler EltadorStopRequested;
        public event EventHandler<RendererErrorEventArgs> OnRendererError;
        public event EventHandler<HmdUsageChangeEventArgs> OnHmdUsageChanged;
        public event EventHandler<RayTracedSunShadowsStatusChangeEventArgs> OnRayTracedSunShadowsStatusChanged;
        /// <summary>
        /// Raised with true to request the library, whose handler may set FilePath, and with false
        /// to release it. Raises happen from Start, Stop and scopes that use the utilities or
        /// hardware API.
        /// </summary>
        public event EventHandler<LibraryUsageChangeEventArgs> OnLibraryUsageChanged;

        /// <summary>
        /// Notify that Eltador has stopped.
        /// </summary>
        public void NotifyEventEltadorStopped()
        {
            EltadorStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The scope takes a handle at construction. If the instance is not RUNNING at that moment,
        /// every handle-based TryGet method of the scope returns false.
        /// </summary>
        public IEltadorApiScope BeginApiScope()
        {
            return new EltadorApiScope(this);
        }

        /// <summary>
        /// Uses the same lock as Stop's status change, so once Stop has set STOP_REQUESTED, no
        /// handle can be added that it would fail to wait for.
        /// </summary>
        private IEltadorApiHandle RequestApiHandle()
        {
            lock (_statusLock)
            {
                if (_status != EltadorInstanceStatus.RUNNING)
                    return null;

                // The handle captures the current Instance pointer and native API. Disposing the
                // handle removes it from the list again.
                var eltadorApiHandle = new EltadorApiHandle(this, Instance, _api);
                _apiHandles.Add(eltadorApiHandle);
                _emptyApiHandlesEvent.Reset();
                return eltadorApiHandle;
            }
        }

        /// <summary>
        /// When the list becomes empty, the event is set and a waiting Stop resumes. Removing a
        /// handle that is not in the list still sets the event if the list is empty.
        /// </summary>
        private void ReleaseApiHandle(EltadorApiHandle apiHandle)
        {
            lock (_statusLock)
            {
                _apiHandles.Remove(apiHandle);
                if (_apiHandles.Count == 0)
                {
                    _emptyApiHandlesEvent.Set();
                }
            }
        }

        /// <summary>
        /// Returns whatever FilePath the subscribers left in the event args after the load
        /// notification.
        /// </summary>
        private string LoadLibrary()
        {
            var args = new LibraryUsageChangeEventArgs(true);
            OnLibraryUsageChanged?.Invoke(this, args);
            return args.FilePath;
        }

        private void UnloadLibrary()
        {
            OnLibraryUsageChanged?.Invoke(this, new LibraryUsageChangeEventArgs(false));
        }

        /// <summary>
        /// A scope owns at most one instance handle and at most one library load, and must be
        /// disposed to give both back.
        /// </summary>
        private class EltadorApiScope : RendererDisposable, IEltadorApiScope
        {
            private readonly EltadorInstance _instance;
            private readonly IEltadorApiHandle _apiHandle;

            /// <summary>
            /// Shared by the utilities and hardware getters, so a scope signals the library load at
            /// most once, and Dispose signals the unload only if a load happened.
            /// </summary>
            private bool _libraryLoaded;
            private bool _isDisposed;

            public EltadorApiScope(EltadorInstance instance)
            {
                _instance = instance;
                _apiHandle = instance.RequestApiHandle();
            }

            /// <summary>
            /// Throws once the scope is disposed. It returns false when the instance was not
            /// running when the scope was created.
            /// </summary>
            private bool TryGetApiHandle(out IEltadorApiHandle apiHandle)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(EltadorApiScope));
                }

                apiHandle = _apiHandle;
                if (apiHandle == null)
                {
                    return false;
                }
                return true;
            }

            public bool TryGetWorldApi(out IEltadorWorldApi worldApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    worldApi = null;
                    return false;
                }

                // The world API gets the scope's handle plus RequestApiHandle as a delegate. The
                // capture API below gets the same.
                worldApi = new EltadorWorldApi(apiHandle, _instance.RequestApiHandle);
                return true;
            }

            public bool TryGetCameraApi(out IEltadorCameraApi cameraApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    cameraApi = null;
                    return false;
                }

                cameraApi = new EltadorCameraApi(apiHandle);
                return true;
            }

            public bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi keyboardInputApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    keyboardInputApi = null;
                    return false;
                }

                keyboardInputApi = new EltadorKeyboardInputApi(apiHandle);
                return true;
            }

            public bool TryGetCaptureApi(out IEltadorCaptureApi captureApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    captureApi = null;
                    return false;
                }

                captureApi = new EltadorCaptureApi(apiHandle, _instance.RequestApiHandle);
                return true;
            }

            public bool TryGetSceneApi(out IEltadorSceneApi sceneApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    sceneApi = null;
                    return false;
                }

                sceneApi = new EltadorSceneApi(apiHandle);
                return true;
            }

            public bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi sunAndLocationApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    sunAndLocationApi = null;
                    return false;
                }

                sunAndLocationApi = new EltadorSunAndLocationApi(apiHandle);
                return true;
            }

            public bool TryGetSelectionApi(out IEltadorSelectionApi selectionApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    selectionApi = null;
                    return false;
                }

                selectionApi = new EltadorSelectionApi(apiHandle);
                return true;
            }

            public bool TryGetAnnotationApi(out IEltadorAnnotationApi annotationApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    annotationApi = null;
                    return false;
                }

                annotationApi = new EltadorAnnotationApi(apiHandle);
                return true;
            }

            /// <summary>
            /// Does not need a running instance. It signals a library load instead of taking a
            /// handle, and returns true unless the scope is disposed.
            /// </summary>
            public bool TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(EltadorApiScope));
                }

                if (!_libraryLoaded)
                {
                    _instance.LoadLibrary();
                    _libraryLoaded = true;
                }

                // Built on the native API object directly, not on a handle, so it is not counted
                // by Stop's wait.
                utilitiesApi = new EltadorUtilitiesApi(_instance._api);
                return true;
            }

            public bool TryGetSettingsApi(out IEltadorSettingsApi settingsApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    settingsApi = null;
                    return false;
                }

                settingsApi = new EltadorSettingsApi(apiHandle);
                return true;
            }

            public bool TryGetRpcApi(out IEltadorRpcApi rpcApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    rpcApi = null;
                    return false;
                }

                rpcApi = new EltadorRpcApi(apiHandle, _instance._logger);
                return true;
            }

            public bool TryGetWindowApi(out IEltadorWindowApi windowApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    windowApi = null;
                    return false;
                }

                windowApi = new EltadorWindowApi(apiHandle);
                return true;
            }

            public bool TryGetVideoEditorApi(out IEltadorVideoEditorApi videoEditorApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    videoEditorApi = null;
                    return false;
                }

                videoEditorApi = new EltadorVideoEditorApi(apiHandle);
                return true;
            }

            /// <summary>
            /// Follows the same rules as the utilities API and shares its _libraryLoaded flag, so
            /// using both signals one load.
            /// </summary>
            public bool TryGetHardwareApi(out IEltadorHardwareApi hardwareApi)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(EltadorApiScope));
                }

                if (!_libraryLoaded)
                {
                    _instance.LoadLibrary();
                    _libraryLoaded = true;
                }

                hardwareApi = new EltadorHardwareApi(_instance._api);
                return true;
            }

            public bool TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    entityGroupApi = null;
                    return false;
                }

                // The entity group API also receives the owning EltadorInstance, as the
                // intersection-query and footprint APIs do below.
                entityGroupApi = new EltadorEntityGroupApi(apiHandle, _instance);
                return true;
            }

            public bool TryGetInteractionApi(out IEltadorInteractionApi interactionApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    interactionApi = null;
                    return false;
                }

                interactionApi = new EltadorInteractionApi(apiHandle);
                return true;
            }

            public bool TryGetPlaceholderApi(out IEltadorPlaceholderApi placeholderApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    placeholderApi = null;
                    return false;
                }

                placeholderApi = new EltadorPlaceholderApi(apiHandle);
                return true;
            }

            public bool TryGetIntersectionQueryApi(out IEltadorIntersectionQueryApi intersectionQueryApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    intersectionQueryApi = null;
                    return false;
                }

                intersectionQueryApi = new EltadorIntersectionQueryApi(apiHandle, _instance);
                return true;
            }

            public bool TryGetFootprintImageApi(out IEltadorFootprintPathApi footprintImageApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    footprintImageApi = null;
                    return false;
                }

                footprintImageApi = new EltadorFootprintPathApi(apiHandle, _instance);
                return true;
            }

            public bool TryGetInputApi(out IEltadorInputApi inputApi)
            {
                if (!TryGetApiHandle(out var apiHandle))
                {
                    inputApi = null;
                    return false;
                }

                inputApi = new EltadorInputApi(apiHandle);
                return true;
            }

            /// <summary>
            /// Cleanup happens only on the disposing path, and only once, because _isDisposed
            /// guards it.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    if (!_isDisposed)
                    {
                        _isDisposed = true;
                        // Disposing the handle removes it from the instance's list, which can let
                        // a waiting Stop proceed.
                        _apiHandle?.Dispose();
                        if (_libraryLoaded)
                        {
                            _instance.UnloadLibrary();
                        }
                    }
                }
                else
                {
                    // A call with disposing false throws instead of releasing anything; the handle
                    // and library reference are given back only through Dispose.
                    throw new InvalidOperationException("EltadorApiScope should be disposed");
                }
            }
        }

        /// <summary>
        /// Wraps the instance pointer and native API for one user. After disposal both are cleared
        /// and the handle is removed from the owner's list.
        /// </summary>
        private class EltadorApiHandle : RendererDisposable, IEltadorApiHandle
        {
            private readonly EltadorInstance _eltadorInstance;

            public EltadorApiHandle(EltadorInstance eltadorInstance, IntPtr instance, IEltadorApiNative api)
            {
                _eltadorInstance = eltadorInstance;
                Instance = instance;
                Api = api;
            }

            public IntPtr Instance { get; private set; }
            public IEltadorApiNative Api { get; private set; }

            /// <summary>
            /// After this call, Instance is IntPtr.Zero and Api is null, so using the handle after
            /// disposal no longer reaches the engine.
            /// </summary>
            public void Invalidate()
            {
                Instance = IntPtr.Zero;
                Api = null;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    Invalidate();
                    _eltadorInstance.ReleaseApiHandle(this);
                }
            }

            /// <summary>
            /// Turns a non-OK result into a logged warning and never throws. OK and CANCELLED
            /// return immediately without querying native code.
            /// </summary>
            public void HandleResult(EltadorResult result, string methodName)
            {
                if (result == EltadorResult.OK || result == EltadorResult.CANCELLED)
                    return;

                // The builder's capacity of 1024 is passed as the buffer size for the native
                // last-error text.
                StringBuilder sb = new StringBuilder(1024);
                Api.Eltador_GetLastError(Instance, sb, (ulong)sb.Capacity);
                string message = sb.ToString();

                // Some codes wrap the native text and others replace it; a code not listed keeps
                // the raw native text. For example, INVALID_FILE from a method named Load logs
                // "API Error: Load: Invalid/inaccessible file (text)".
                if (result == EltadorResult.NOT_IMPLEMENTED)
                    message = $"{methodName}: Method is not implemented";
                else if (result == EltadorResult.GENERIC_ERROR)
                    message = $"{methodName}: Generic error ({message})";
                else if (result == EltadorResult.INVALID_PARAMETER)
                    message = $"{methodName}: Invalid parameter ({message})";
                else if (result == EltadorResult.INVALID_FILE)
                    message = $"{methodName}: Invalid/inaccessible file ({message})";
                else if (result == EltadorResult.INVALID_OPERATION)
                    message = $"{methodName}: Invalid operation ({message})";
                else if (result == EltadorResult.INVALID_TEXTURE)
                    message = $"{methodName}: Invalid texture ({message})";
                else if (result == EltadorResult.ENGINE_NOT_INITIALIZED)
                    message = $"{methodName}: Eltador is not initialized";
                else if (result == EltadorResult.MODEL_DOES_NOT_EXIST)
                    message = $"{methodName}: Model does not exist";
                else if (result == EltadorResult.MODEL_ALREADY_EXISTS)
                    message = $"{methodName}: Model already exists";
                else if (result == EltadorResult.MODEL_STILL_IN_USE)
                    message = $"{methodName}: Model is still in use";
                else if (result == EltadorResult.INSTANCE_DOES_NOT_EXIST)
                    message = $"{methodName}: Instance does not exist";
                else if (result == EltadorResult.INSTANCE_ALREADY_EXISTS)
                    message = $"{methodName}: Instance already exists";
                else if (result == EltadorResult.MATERIAL_DOES_NOT_EXIST)
                    message = $"{methodName}: Material does not exist";
                else if (result == EltadorResult.MATERIAL_ALREADY_EXISTS)
                    message = $"{methodName}: Material already exists";
                else if (result == EltadorResult.LIGHT_DOES_NOT_EXIST)
                    message = $"{methodName}: Light does not exist";
                else if (result == EltadorResult.LIGHT_ALREADY_EXISTS)
                    message = $"{methodName}: Light already exists";
                else if (result == EltadorResult.NO_RENDER_WINDOW)
                    message = $"{methodName}: No render window";
                else if (result == EltadorResult.SOUND_SOURCE_DOES_NOT_EXIST)
                    message = $"{methodName}: Sound source does not exist";
                else if (result == EltadorResult.IO_ERROR)
                    message = $"{methodName}: IO error ({message})";
                else if (result == EltadorResult.CANCELLED)
                    message = $"{methodName}: Cancelled";
                else if (result == EltadorResult.INVALID_ID)
                    message = $"{methodName}: Invalid ID";
                else if (result == EltadorResult.GROUP_ALREADY_EXISTS)
                    message = $"{methodName}: Group already exists";
                else if (result == EltadorResult.GROUP_DOES_NOT_EXIST)
                    message = $"{methodName}: Group does not exist";
                else if (result == EltadorResult.INVALID_STATE)
                    message = $"{methodName}: Invalid state";
                else if (result == EltadorResult.INTERNAL_TIMEOUT)
                    message = $"{methodName}: Internal timeout occured";
                else if (result == EltadorResult.GROUP_EMPTY)
                    message = $"{methodName}: Group is empty";
                else if (result == EltadorResult.GROUP_INVALID)
                    message = $"{methodName}: Group contains invalid entities";

                // Logged through the owning instance's logger at WARNING level; callers decide for
                // themselves whether the result is fatal.
                _eltadorInstance._logger.Log(RendererLogLevel.WARNING, "API Error: " + message);
            }
        }
    }
}
