using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.ClickTracking;
using Eltador.RendererApi;
using Eltador.UserAccounts;

namespace Eltador.Standalone.ErrorHandler
{
    public class DummyChaosAuthenticationManager : IChaosAuthenticationManager
    {
        #region Implementation of IAuthenticationManager

        /// <summary>
        /// It has no setter or initializer, so it is always null.
        /// </summary>
        public string AccountId { get; }

        /// <summary>
        /// The empty accessors discard every subscription, so a handler added here is never stored
        /// and can never run.
        /// </summary>
        public event EventHandler<AccountUserAction> AccountAction
        {
            add { }
            remove { }
        }

        /// <summary>
        /// As with AccountAction, subscribing does nothing, so no status change will ever be
        /// reported.
        /// </summary>
        public event Action<AuthenticationStatus> AuthenticationStatusChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Completes at once with a null token; callers that need a token get null and must cope
        /// with it.
        /// </summary>
        public Task<string> GetAuthenticationTokenAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// It is get-only with no initializer, so it keeps its type's default value for the
        /// object's whole life; AuthenticateAsync hands back that same value.
        /// </summary>
        public AuthenticationStatus AuthenticationStatus { get; }

        /// <summary>
        /// Signs nobody in: the status stays as it is.
        /// </summary>
        public Task<AuthenticationStatus> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default)
        {
            // Login, password and cancellation token are all ignored, and the returned task is
            // already completed.
            return Task.FromResult(AuthenticationStatus);
        }

        /// <summary>
        /// There is nothing to clear, because no token is ever stored.
        /// </summary>
        public void ClearAuthenticationToken()
        {
        }

        #endregion
    }

    public class DummyEltadorApiScope : IEltadorApiScope
    {
        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region Implementation of IEltadorApiScope

        /// <summary>
        /// The out parameter must be assigned before returning; null paired with false tells the
        /// caller not to use it.
        /// </summary>
        public bool TryGetAnnotationApi(out IEltadorAnnotationApi annotationApi)
        {
            annotationApi = null;
            return false;
        }

        public bool TryGetCameraApi(out IEltadorCameraApi cameraApi)
        {
            cameraApi = null;
            return false;
        }

        public bool TryGetCaptureApi(out IEltadorCaptureApi captureApi)
        {
            captureApi = null;
            return false;
        }

        public bool TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi)
        {
            entityGroupApi = null;
            return false;
        }

        public bool TryGetFootprintImageApi(out IEltadorFootprintPathApi footprintImageApi)
        {
            footprintImageApi = null;
            return false;
        }

        public bool TryGetHardwareApi(out IEltadorHardwareApi hardwareApi)
        {
            hardwareApi = null;
            return false;
        }

        public bool TryGetInteractionApi(out IEltadorInteractionApi interactionApi)
        {
            interactionApi = null;
            return false;
        }

        public bool TryGetIntersectionQueryApi(out IEltadorIntersectionQueryApi intersectionQueryApi)
        {
            intersectionQueryApi = null;
            return false;
        }

        public bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi keyboardInputApi)
        {
            keyboardInputApi = null;
            return false;
        }

        public bool TryGetPlaceholderApi(out IEltadorPlaceholderApi placeholderApi)
        {
            placeholderApi = null;
            return false;
        }

        public bool TryGetRpcApi(out IEltadorRpcApi rpcApi)
        {
            rpcApi = null;
            return false;
        }

        public bool TryGetSceneApi(out IEltadorSceneApi sceneApi)
        {
            sceneApi = null;
            return false;
        }

        public bool TryGetSelectionApi(out IEltadorSelectionApi selectionApi)
        {
            selectionApi = null;
            return false;
        }

        public bool TryGetSettingsApi(out IEltadorSettingsApi settingsApi)
        {
            settingsApi = null;
            return false;
        }

        public bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi sunAndLocationApi)
        {
            sunAndLocationApi = null;
            return false;
        }

        public bool TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi)
        {
            utilitiesApi = null;
            return false;
        }

        public bool TryGetVideoEditorApi(out IEltadorVideoEditorApi videoEditorApi)
        {
            videoEditorApi = null;
            return false;
        }

        public bool TryGetWindowApi(out IEltadorWindowApi windowApi)
        {
            windowApi = null;
            return false;
        }

        public bool TryGetWorldApi(out IEltadorWorldApi worldApi)
        {
            worldApi = null;
            return false;
        }

        /// <summary>
        /// Like every getter above, it reports the API as absent.
        /// </summary>
        public bool TryGetInputApi(out IEltadorInputApi inputApi)
        {
            inputApi = null;
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Renderer instance that never runs: Start returns false, Stop does nothing, and nothing in
    /// this class raises its events.
    /// </summary>
    public class DummyEltadorInstance : IEltadorInstance
    {
        #region Implementation of IEltadorInstance

        /// <summary>
        /// Never started (Start always fails), so it is never running and always stopped.
        /// </summary>
        public bool IsRunning => false;

        /// <summary>
        /// A constant true, kept consistent with IsRunning being false.
        /// </summary>
        public bool IsStopped => true;

        /// <summary>
        /// These field-like events store subscribers, but no code in this class invokes them, so
        /// those handlers are never called.
        /// </summary>
        public event EventHandler EltadorStarted;
        public event EventHandler EltadorStopped;
        public event EventHandler EltadorStopRequested;
        public event EventHandler<RendererErrorEventArgs> OnRendererError;
        public event EventHandler<HmdUsageChangeEventArgs> OnHmdUsageChanged;
        public event EventHandler<RayTracedSunShadowsStatusChangeEventArgs> OnRayTracedSunShadowsStatusChanged;
        public event EventHandler<LibraryUsageChangeEventArgs> OnLibraryUsageChanged;

        public IEltadorApiScope BeginApiScope()
        {
            // C# name lookup resolves this to the nested private class below rather than the
            // namespace-level one, and a new scope is created on each call.
            return new DummyEltadorApiScope();
        }

        public bool ShouldShowCrashWindow()
        {
            return false;
        }

        /// <summary>
        /// The parameters are ignored (null included) and failure is reported; the
        /// StartupParameters property is left unchanged.
        /// </summary>
        public bool Start(IStartupParameters startupParameters = null)
        {
            return false;
        }

        /// <summary>
        /// There is nothing to stop, since the instance never starts.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Created once when the instance is built, so every read returns the same object.
        /// </summary>
        public IStartupParameters StartupParameters { get; } = new StartupParameters();

        #endregion

        /// <summary>
        /// Private scope returned by BeginApiScope; like the public one above, every TryGet gives
        /// null and false, and Dispose does nothing.
        /// </summary>
        private class DummyEltadorApiScope : IEltadorApiScope
        {
            #region Implementation of IDisposable

            public void Dispose()
            {
            }

            #endregion

            #region Implementation of IEltadorApiScope

            public bool TryGetAnnotationApi(out IEltadorAnnotationApi annotationApi)
            {
                annotationApi = null;
                return false;
            }

            public bool TryGetCameraApi(out IEltadorCameraApi cameraApi)
            {
                cameraApi = null;
                return false;
            }

            public bool TryGetCaptureApi(out IEltadorCaptureApi captureApi)
            {
                captureApi = null;
                return false;
            }

            public bool TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi)
            {
                entityGroupApi = null;
                return false;
            }

            public bool TryGetFootprintImageApi(out IEltadorFootprintPathApi footprintImageApi)
            {
                footprintImageApi = null;
                return false;
            }

            public bool TryGetHardwareApi(out IEltadorHardwareApi hardwareApi)
            {
                hardwareApi = null;
                return false;
            }

            public bool TryGetInteractionApi(out IEltadorInteractionApi interactionApi)
            {
                interactionApi = null;
                return false;
            }

            public bool TryGetIntersectionQueryApi(out IEltadorIntersectionQueryApi intersectionQueryApi)
            {
                intersectionQueryApi = null;
                return false;
            }

            public bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi keyboardInputApi)
            {
                keyboardInputApi = null;
                return false;
            }

            public bool TryGetPlaceholderApi(out IEltadorPlaceholderApi placeholderApi)
            {
                placeholderApi = null;
                return false;
            }

            public bool TryGetRpcApi(out IEltadorRpcApi rpcApi)
            {
                rpcApi = null;
                return false;
            }

            public bool TryGetSceneApi(out IEltadorSceneApi sceneApi)
            {
                sceneApi = null;
                return false;
            }

            public bool TryGetSelectionApi(out IEltadorSelectionApi selectionApi)
            {
                selectionApi = null;
                return false;
            }

            public bool TryGetSettingsApi(out IEltadorSettingsApi settingsApi)
            {
                settingsApi = null;
                return false;
            }

            public bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi sunAndLocationApi)
            {
                sunAndLocationApi = null;
                return false;
            }

            public bool TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi)
            {
                utilitiesApi = null;
                return false;
            }

            public bool TryGetVideoEditorApi(out IEltadorVideoEditorApi videoEditorApi)
            {
                videoEditorApi = null;
                return false;
            }

            public bool TryGetWindowApi(out IEltadorWindowApi windowApi)
            {
                windowApi = null;
                return false;
            }

            public bool TryGetWorldApi(out IEltadorWorldApi worldApi)
            {
                worldApi = null;
                return false;
            }

            /// <summary>
            /// The last getter follows the same rule: a null out value and false.
            /// </summary>
            public bool TryGetInputApi(out IEltadorInputApi inputApi)
            {
                inputApi = null;
                return false;
            }

            #endregion
        }
    }
}
