/*
 * Relays renderer camera-parameter changes as a .NET event. It hooks the instance's start and stop
 * events at construction. On start it subscribes to the camera API inside an API scope and keeps
 * the subscription, and on stop it disposes it. If the camera API is unavailable at start, no
 * changes are relayed for that run.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class RendererCameraObserver : IRendererCameraObserver
    {
        #region Private Fields

        private readonly IEltadorInstance _instance;
        private IDisposable? _cameraCallBackSubcriptionContext;
        #endregion

        #region Events

        public event EventHandler<CameraParamsChangedEventArgs>? CameraParamsChanged;

        #endregion

        #region Constructors

        public RendererCameraObserver(IEltadorInstance instance)
        {
            _instance = instance;
            _instance.EltadorStarted += EltadorInstance_OnEltadorStarted;
            _instance.EltadorStopped += EltadorInstance_OnEltadorStopped;
        }

        private void EltadorInstance_OnEltadorStarted(object? sender, EventArgs e)
        {
            using var apiScope = this._instance.BeginApiScope();
            if (apiScope.TryGetCameraApi(out var api))
            {
                api.SubscribeToCameraParamsChanged(CameraApi_OnCameraParamsChanged,
                    out _cameraCallBackSubcriptionContext);
            }
        }

        private void EltadorInstance_OnEltadorStopped(object? sender, EventArgs e)
        {
            _cameraCallBackSubcriptionContext?.Dispose();
        }

        private void CameraApi_OnCameraParamsChanged(in EltadorAPI.CameraParams cameraParams)
        {
            // Wraps each change in CameraParamsChangedEventArgs with this observer as sender.
            CameraParamsChanged?.Invoke(this, new CameraParamsChangedEventArgs(cameraParams));
        }

        #endregion

    }
}
