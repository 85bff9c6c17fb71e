/*
 * Starts and stops native capture jobs (standalone creation, video, preview, screenshots, batch
 * screenshots, panoramas) and sets two capture options by console command, all on the held
 * handle's native instance. Every start call follows one path: wrap a completion lambda, pass it
 * to the native start function, report the immediate result with HandleResult and return it. The
 * completion lambda runs later. It asks the handle factory for a handle, reports the native return
 * code through it, disposes it, and then calls the caller's own callback. Overloads that take a
 * progress callback also return a disposable, which the caller owns.
 */
using System;

namespace Eltador.RendererApi
{
    internal class EltadorCaptureApi : IEltadorCaptureApi
    {
        /// <summary>
        /// Handle used for every synchronous native call and report made by these methods.
        /// </summary>
        private readonly IEltadorApiHandle _eltadorHandle;
        /// <summary>
        /// Factory called inside completion callbacks to get a handle for reporting. Its result may
        /// be null and is disposed after each use.
        /// </summary>
        private readonly Func<IEltadorApiHandle> _apiHandleRequestFunc;

        public EltadorCaptureApi(IEltadorApiHandle eltadorHandle, Func<IEltadorApiHandle> apiHandleRequestFunc)
        {
            _eltadorHandle = eltadorHandle;
            _apiHandleRequestFunc = apiHandleRequestFunc;
        }

        /// <summary>
        /// The returned result covers only whether the native side accepted the request. The final
        /// outcome arrives later as returnCode and message in the callback.
        /// </summary>
        public EltadorResult StartCreateStandalone(string dir, string standaloneName, StandaloneMode mode, EltadorAPI.CallbackProcExt onFinish = null)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_StartCreateStandalone(_eltadorHandle.Instance, dir, standaloneName, mode,
                MarshalExtensions.MakePinnedDelegate(new EltadorAPI.CallbackProcExt((returnCode, message) =>
                {
                    // A handle is fetched at callback time instead of reusing _eltadorHandle. If
                    // the factory returns null, reporting is skipped, but onFinish still runs
                    // because a using block accepts null.
                    using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                    {
                        eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartCreateStandalone)}");
                    }

                    // The caller's callback runs after the code has been reported and gets the
                    // native return code and message unchanged.
                    onFinish?.Invoke(returnCode, message);
                })));

            // The start result is reported whether or not it is SUCCESS, then returned so callers
            // can branch on it themselves.
            _eltadorHandle.HandleResult(result, nameof(StartCreateStandalone));

            return result;
        }

        public EltadorResult StartVideoCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            // Overload without a progress callback. The discarded subscription context is always
            // null on this path because onUpdate is null.
            return StartVideoCapturing(fileName, onFinished, null, out _);
        }

        /// <summary>
        /// When onUpdate is given, its converted delegate goes to the native call and the handle
        /// from MakePinnedDelegate is wrapped in subscriptionContext, which the caller disposes
        /// once progress is no longer wanted. Without onUpdate, a null progress delegate is passed
        /// and subscriptionContext stays null.
        /// </summary>
        public EltadorResult StartVideoCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext)
        {
            EltadorAPI.EltadorCallbackProcProgress onUpdateDelegate = null;
            // An out parameter must be assigned on every path, so it starts as null for the
            // no-progress case.
            subscriptionContext = null;
            if (onUpdate != null)
            {
                onUpdateDelegate = onUpdate.MakePinnedDelegate(out var onUpdateGch);
                subscriptionContext = new CallbackHandleWrapper(onUpdateGch);
            }

            EltadorResult result = _eltadorHandle.Api.Eltador_StartVideoCapturing(_eltadorHandle.Instance, fileName,
            MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(returnCode =>
            {
                using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                {
                    // Same reporting as the standalone callback. Only the text differs, so logs
                    // can tell the callbacks apart.
                    eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartVideoCapturing)}");
                }

                onFinished?.Invoke(returnCode);
            })), onUpdateDelegate, true);

            _eltadorHandle.HandleResult(result, nameof(StartVideoCapturing));

            return result;
        }

        /// <summary>
        /// The defaults 0 and -1 are passed through as given, and the native call decides how the
        /// end index is read.
        /// </summary>
        public EltadorResult StartVideoPreview(int startKeyframeIndex = 0, int endKeyframeIndex = -1, EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_StartVideoPreview(_eltadorHandle.Instance, startKeyframeIndex, endKeyframeIndex,
            MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(returnCode =>
            {
                using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                {
                    eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartVideoPreview)}");
                }

                onFinished?.Invoke(returnCode);
            })));

            _eltadorHandle.HandleResult(result, nameof(StartVideoPreview));

            return result;
        }

        public EltadorResult StartScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            return StartScreenshotCapturing(fileName, onFinished, null, out _);
        }

        /// <summary>
        /// Same flow as the progress overload of StartVideoCapturing. Only the native entry point
        /// and the name used in reports differ.
        /// </summary>
        public EltadorResult StartScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext)
        {
            EltadorAPI.EltadorCallbackProcProgress onUpdateDelegate = null;
            subscriptionContext = null;
            if (onUpdate != null)
            {
                onUpdateDelegate = onUpdate.MakePinnedDelegate(out var onUpdateGch);
                subscriptionContext = new CallbackHandleWrapper(onUpdateGch);
            }

            EltadorResult result = _eltadorHandle.Api.Eltador_StartScreenshotCapturing(_eltadorHandle.Instance, fileName,
            MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(returnCode =>
            {
                using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                {
                    eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartScreenshotCapturing)}");
                }

                onFinished?.Invoke(returnCode);
            })), onUpdateDelegate, true);

            _eltadorHandle.HandleResult(result, nameof(StartScreenshotCapturing));

            return result;
        }
        
        public EltadorResult StartBatchScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            return StartBatchScreenshotCapturing(fileName, onFinished, null, out _);
        }

        /// <summary>
        /// Same flow again, using the batch screenshot entry point.
        /// </summary>
        public EltadorResult StartBatchScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext)
        {
            EltadorAPI.EltadorCallbackProcProgress onUpdateDelegate = null;
            subscriptionContext = null;
            if (onUpdate != null)
            {
                onUpdateDelegate = onUpdate.MakePinnedDelegate(out var onUpdateGch);
                subscriptionContext = new CallbackHandleWrapper(onUpdateGch);
            }

            EltadorResult result = _eltadorHandle.Api.Eltador_StartBatchScreenshotCapturing(_eltadorHandle.Instance, fileName,
            MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(returnCode =>
            {
                using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                {
                    eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartBatchScreenshotCapturing)}");
                }

                onFinished?.Invoke(returnCode);
            })), onUpdateDelegate, true);

            _eltadorHandle.HandleResult(result, nameof(StartBatchScreenshotCapturing));
            return result;
        }

        public EltadorResult ShowCaptureSafeFrame(bool showSafeFrame)
        {
            // Builds a console command from the flag: true gives "r_showCaptureSafeFrame 1" and
            // false gives "r_showCaptureSafeFrame 0".
            string cmd = "r_showCaptureSafeFrame " + (showSafeFrame ? "1" : "0");
            EltadorResult result = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance, cmd, false);
            _eltadorHandle.HandleResult(result, nameof(ShowCaptureSafeFrame));

            return result;
        }

        public EltadorResult ConfigurePanorama(bool isStereo)
        {
            // Same scheme as ShowCaptureSafeFrame: true sends "pa_stereo 1" and false sends
            // "pa_stereo 0".
            string cmd = "pa_stereo " + (isStereo ? "1" : "0");
            EltadorResult result = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance, cmd, false);
            _eltadorHandle.HandleResult(result, nameof(ConfigurePanorama));

            return result;
        }

        public EltadorResult StartPanoramaCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            return StartPanoramaCapturing(fileName, onFinished, null, out _);
        }

        /// <summary>
        /// Same flow as the other progress overloads, using the panorama entry point.
        /// </summary>
        public EltadorResult StartPanoramaCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext)
        {
            EltadorAPI.EltadorCallbackProcProgress onUpdateDelegate = null;
            subscriptionContext = null;
            if (onUpdate != null)
            {
                onUpdateDelegate = onUpdate.MakePinnedDelegate(out var onUpdateGch);
                subscriptionContext = new CallbackHandleWrapper(onUpdateGch);
            }
            EltadorResult result = _eltadorHandle.Api.Eltador_StartPanoramaCapturing(_eltadorHandle.Instance, fileName,
            MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(returnCode =>
            {
                using (IEltadorApiHandle eltadorHandle = _apiHandleRequestFunc())
                {
                    eltadorHandle?.HandleResult(((EltadorResult)returnCode), $"Callback from {nameof(StartPanoramaCapturing)}");
                }

                onFinished?.Invoke(returnCode);
            })), onUpdateDelegate, true);

            _eltadorHandle.HandleResult(result, nameof(StartPanoramaCapturing));

            return result;
        }

        public EltadorResult StopCapturing()
        {
            // Stopping goes through the native cancel entry point, and its result is reported and
            // returned the same way as the start calls.
            EltadorResult result = _eltadorHandle.Api.Eltador_CancelCapturing(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(StopCapturing));
            return result;
        }
    }
}
