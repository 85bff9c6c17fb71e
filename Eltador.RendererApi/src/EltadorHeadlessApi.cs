/*
 * Wraps headless-mode queries and host-memory screenshot capture for one API handle. Capture takes
 * two steps: a console command sets the capture resolution from the output image size, and native
 * capture starts only if that succeeds. Completion comes later through a callback, which reports
 * the code through a freshly requested handle and then calls the caller's onFinished.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    internal class EltadorHeadlessApi : IEltadorHeadlessApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        private readonly Func<IEltadorApiHandle> _apiHandleRequestFunc;

        public EltadorHeadlessApi(IEltadorApiHandle eltadorHandle, Func<IEltadorApiHandle> apiHandleRequestFunc)
        {
            _eltadorHandle = eltadorHandle;
            _apiHandleRequestFunc = apiHandleRequestFunc;
        }

        public EltadorResult IsHeadlessModeEnabled(out bool isEnabled)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_GetIsHeadlessModeEnabled(_eltadorHandle.Instance, out isEnabled);
            _eltadorHandle.HandleResult(result, nameof(IsHeadlessModeEnabled));

            return result;
        }

        public EltadorResult StartHostMemoryScreenshotCapturing(LayeredHostMemory outputLayeredHostMemory,
            EltadorAPI.EltadorCallbackProc onFinished = null)
        {
            // For example, an image size of 1920 by 1080 sends "r_captureResolution 1920 1080".
            // Because waitForExecution is false, this call doesn't wait for the command to run.
            EltadorResult resultSetResolution = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance,
                $"r_captureResolution {outputLayeredHostMemory.imageSize.x} {outputLayeredHostMemory.imageSize.y}",
                waitForExecution: false);
            _eltadorHandle.HandleResult(resultSetResolution, nameof(StartHostMemoryScreenshotCapturing));
            // If the resolution command fails, the method returns its result here and capture is
            // not started.
            if (resultSetResolution != EltadorResult.SUCCESS)
            {
                return resultSetResolution;
            }

            EltadorResult result = _eltadorHandle.Api.Eltador_StartHostMemoryScreenshotCapturing(
                _eltadorHandle.Instance, outputLayeredHostMemory.AsNativeMemory,
                MarshalExtensions.MakePinnedDelegate(new EltadorAPI.EltadorCallbackProc(ApiCallback)));
            _eltadorHandle.HandleResult(result, nameof(StartHostMemoryScreenshotCapturing));

            return result;

            void ApiCallback(int returnCode)
            {
                // A new handle is requested for each callback and disposed afterwards. If the
                // function returns null, the code is not reported, but onFinished still runs.
                using (var handle = _apiHandleRequestFunc())
                {
                    handle?.HandleResult((EltadorResult)returnCode,
                        $"Callback from {nameof(StartHostMemoryScreenshotCapturing)}");
                }

                // Receives the raw native return code, not the EltadorResult cast.
                onFinished?.Invoke(returnCode);
            }
        }
    }
}
