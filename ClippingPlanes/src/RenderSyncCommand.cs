/*
 * A Rhino command that starts the render host if it is stopped, or, if it is already running,
 * pushes the current document into it again. Each push reads the sun, camera, scene and converted
 * materials from the document. The sun and camera go to the host through scoped API handles. The
 * scene and materials then go to the identity map, the material writer, the document listener and
 * the clipping-plane sink. A render gate is acquired before each push and released on a background
 * task only after the host reports two rendered frames.
 */
using System;
using System.Threading.Tasks;

using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace ClippingPlanes
{
    public class RenderSyncCommand : Command
    {
        private readonly RenderHost renderHost;
        private readonly ClippingPlaneSink clippingPlaneSink;
        private readonly EventSource eventSource;
        /// <summary>
        /// Subscription opened when the host is started, or null when none is held; it is the only
        /// field that changes after construction.
        /// </summary>
        private IDisposable resultsBrowserScope;
        private readonly IIdentityMap identityMap;
        private readonly SceneTransform sceneTransform;
        private readonly MaterialExporter materialExporter;
        private readonly MaterialWriter materialWriter;
        private readonly SunReader sunReader;
        private readonly CameraParamsExtractor cameraParamsExtractor;
        private readonly IRhinoDocumentListener documentListener;
        private readonly PreflightChecker preflightChecker;
        private readonly ErrorLogger errorLogger;
        private readonly INormalizerProvider normalizerProvider;
        private readonly ExportLog exportLog;
        private readonly RenderGate renderGate;
        public RenderSyncCommand(RenderHost renderHost_par, ClippingPlaneSink clippingPlaneSink_par, EventSource eventSource_par, IIdentityMap identityMap_par, SceneTransform sceneTransform_par, MaterialExporter materialExporter_par, MaterialWriter materialWriter_par, SunReader sunReader_par, CameraParamsExtractor cameraParamsExtractor_par, IRhinoDocumentListener documentListener_par, PreflightChecker preflightChecker_par, ErrorLogger errorLogger_par, INormalizerProvider normalizerProvider_par, ExportLog exportLog_par, RenderGate renderGate_par)
        {
            renderHost = renderHost_par;
            clippingPlaneSink = clippingPlaneSink_par;
            eventSource = eventSource_par;
            identityMap = identityMap_par;
            sceneTransform = sceneTransform_par;
            materialExporter = materialExporter_par;
            materialWriter = materialWriter_par;
            sunReader = sunReader_par;
            cameraParamsExtractor = cameraParamsExtractor_par;
            documentListener = documentListener_par;
            preflightChecker = preflightChecker_par;
            errorLogger = errorLogger_par;
            normalizerProvider = normalizerProvider_par;
            exportLog = exportLog_par;
            renderGate = renderGate_par;
            // Kept for the command's lifetime, so the subscription is dropped whenever the host
            // stops, whatever stopped it.
            renderHost.EltadorStopped += new EventHandler(OnEltadorStopped);
        }

        /// <summary>
        /// The name of the command as it appears on the Rhino command list.
        /// </summary>
        public override string EnglishName
        {
            get { return Strings.ReadString(4082); }
        }

        /// <summary>
        /// Only a failed preflight returns Cancel; Success is returned when the host is neither
        /// running nor stopped, when Start returns false, and when startup throws.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ErrorReporter.Log(exportLog, Strings.ReadString(4121));
            if (renderHost.IsRunning)
            {
                SynchronizeDocument(doc);
            }
            else if (renderHost.IsStopped)
            {
                // Drops any scope left from an earlier start, so this field never holds two
                // subscriptions.
                DisposeResultsBrowserScope();
                if (!preflightChecker.Check())
                {
                    return Rhino.Commands.Result.Cancel;
                }
                try
                {
                    resultsBrowserScope = eventSource.Subscribe();
                    bool result = false;
                    // Start runs through DispatcherHelper.Invoke and the lambda captures its
                    // return value; the document is pushed only when it is true.
                    DispatcherHelper.Invoke(() => result = renderHost.Start());
                    if (result)
                    {
                        SynchronizeDocument(doc);
                    }
                }
                catch (Exception ex)
                {
                    // A throw from Subscribe, Start or the push leaves no subscription open.
                    DisposeResultsBrowserScope();
                    errorLogger.LogException(ex);
                }
            }
            return Rhino.Commands.Result.Success;
        }

        private void SynchronizeDocument(RhinoDoc rhDoc)
        {
            // Released not in this method but by CompleteWhenFramesRendered, which the finally
            // block always starts, even if a step below throws.
            renderGate.Acquire();

            try
            {
                var sun = sunReader.ReadSun(rhDoc);
                var cameraParams = cameraParamsExtractor.GetCameraParams(rhDoc);
                var scene = sceneTransform.ExportDocument(rhDoc);
                var normalizer = normalizerProvider.GetNormalizer(rhDoc.Path);
                var materials = materialExporter.ConvertAllMaterials(rhDoc, normalizer);
                // The sun is optional and is skipped when null; the camera update below has no
                // such check.
                if (sun != null)
                {
                    // A null handle means the host gave no access, so the sun is silently not set;
                    // using disposes the handle after the call.
                    using (var sunAccess = renderHost.RequestSunAndLocationApiAccess())
                    {
                        if (sunAccess != null)
                        {
                            sunAccess.SetSun(sun);
                        }
                    }
                }
                using (var d = renderHost.RequestCameraApiAccess())
                {
                    if (d != null)
                    {
                        d.UpdateCamera(cameraParams, CameraMode.RENDERER_CUSTOM1);
                    }
                }
                // The scene is stored in the map before its texture mappings are loaded, and the
                // sink receives the scene and materials only after the map and writer hold them.
                identityMap.Set(scene);
                identityMap.LoadMappings(sceneTransform.GetObjectTextureMap(rhDoc));
                materialWriter.Set(materials);
                documentListener.OnDocumentOpened(rhDoc);
                clippingPlaneSink.Update(scene, materials, true);
            }
            finally
            {
                // Not awaited: SynchronizeDocument returns at once, and the gate is released later
                // on a thread-pool thread.
                var task = Task.Run(() => CompleteWhenFramesRendered());
            }
        }

        private void CompleteWhenFramesRendered()
        {
            WaitForNumFramesRendered();
            // If no API access is available, the wait returns immediately and the gate is released
            // without waiting for frames.
            renderGate.Release();
        }
        // This will only return when Eltador rendered 2 frames.
        private void WaitForNumFramesRendered()
        {
            using (var api = renderHost.RequestApiAccess())
            {
                if (api == null)
                    return;
                // Blocks this background thread until the host reports two frames rendered.
                api.Api.Eltador_WaitForNumFramesRendered(api.Instance, 2UL);
            }
        }
        private void DisposeResultsBrowserScope()
        {
            // Copies the field to a local, disposes it, then clears the field, so a second call
            // does nothing.
            var disposeable = resultsBrowserScope;
            if (disposeable != null)
                disposeable.Dispose();
            resultsBrowserScope = null;
        }
        private void OnEltadorStopped(object o, EventArgs e)
        {
            DisposeResultsBrowserScope();
        }
    }
}
