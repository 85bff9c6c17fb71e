/*
 * Renders a shadow study by exporting the model and its materials on the calling thread while a
 * background task starts the renderer, sends it the sun position and the camera of the active
 * view, and pushes the exported scene to it. The scene first gets quickly exported preview
 * materials and then the final ones. The two threads hand off through reset events, captured
 * locals and a shared cancellation source. Progress notifications map each export stage into its
 * own percentage band. PrepareShadows does the same export and scene update without starting the
 * renderer, either wholly on the calling thread or with the renderer updates on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace LightEditing
{
    /// <summary>
    /// Keeps no state between calls other than the RunSynchronously flag; each threaded run creates
    /// its own events and cancellation source.
    /// </summary>
    public class ShadowStudyRunner
    {
        private readonly SceneExporter sceneExporter;
        private readonly RenderService renderService;
        private readonly ILogger logger;
        private readonly IMaterialExporter materialExporter;
        private readonly IMaterialLibrary materialLibrary;
        private readonly LocationBuilder locationBuilder;
        private readonly IBusyIndicator busyIndicator;
        private readonly IErrorLogger errorLogger;
        private readonly ISceneUpdater sceneUpdater;
        private readonly CameraMath cameraMath;
        private readonly ExportContext exportContext;

        /// <summary>
        /// Selects the calling-thread path in PrepareShadows and makes RenderShadows throw.
        /// </summary>
        private bool runSynchronously;

        public ShadowStudyRunner(SceneExporter sceneExporter, IMaterialExporter materialExporter, ExportContext exportContext, IMaterialLibrary materialLibrary, ISceneUpdater sceneUpdater, ILogger logger, RenderService renderService, CameraMath cameraMath, LocationBuilder locationBuilder, IBusyIndicator busyIndicator, IErrorLogger errorLogger)
        {
            this.sceneExporter = sceneExporter;
            this.materialExporter = materialExporter;
            this.exportContext = exportContext;
            this.materialLibrary = materialLibrary;
            this.sceneUpdater = sceneUpdater;
            this.renderService = renderService;
            this.cameraMath = cameraMath;
            this.locationBuilder = locationBuilder;
            this.busyIndicator = busyIndicator;
            this.errorLogger = errorLogger;
            this.logger = logger;
        }

        public bool RunSynchronously
        {
            get => runSynchronously;
            set => runSynchronously = value;
        }

        /// <summary>
        /// Returns once the model and both material sets are exported and the renderer's start
        /// attempt has ended, not when rendering is done, so the background task may still be
        /// applying final materials. A cancellation or a false start ends the method without an
        /// exception, while a start exception is rethrown wrapped after the calling thread's work
        /// stops.
        /// </summary>
        public void RenderShadows(IStatusMessage progress, SketchupModel model)
        {
            // Rejected before BeginBusy, so nothing needs undoing.
            if (RunSynchronously)
            {
                throw new NotSupportedException();
            }
            Log.Info(logger, StringTable.GetString2(6695));
            busyIndicator.BeginBusy();

            // sunReady means preview materials exist, renderFinished means final materials exist,
            // and renderDone means the start attempt has ended, whether it succeeded, returned
            // false or threw.
            var sunReady = new ManualResetEvent(false);
            var renderFinished = new ManualResetEvent(false);
            var renderDone = new ManualResetEvent(false);
            Instance sceneInstance = null;
            Dictionary<MaterialKey, MaterialExportResult> previewPositions = null;
            Dictionary<MaterialKey, MaterialExportResult> finalPositions = null;
            Canvas activeView = model.ActiveView;
            var shadowInfo = locationBuilder.BuildSolarContext(model.ShadowInfo);
            var cameraParams = cameraMath.GetCameraParams(activeView);
            var stopwatch = Stopwatch.StartNew();
            Exception error = null;
            var cancelSource = new CancellationTokenSource();

            // A renderer stop at any point cancels the shared token, which releases the background
            // task's waits and is passed to the exporters.
            EventHandler onEltadorStopped = (sender, e) => cancelSource.Cancel();

            Task.Run(() =>
            {
                renderService.EltadorStopped += onEltadorStopped;
                try
                {
                    try
                    {
                        // A false return cancels without recording an error; a throw is stored in
                        // error so the calling thread can rethrow it.
                        if (!renderService.Start())
                        {
                            cancelSource.Cancel();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(logger, ex, StringTable.GetString2(11683), LogLevel.Error);
                        error = ex;
                        cancelSource.Cancel();
                        return;
                    }
                    finally
                    {
                        // Set on every outcome of the start attempt, so the calling thread's waits
                        // on renderDone are released even when the start failed.
                        renderDone.Set();
                    }

                    try
                    {
                        bool isFinal;
                        // Sun and camera are sent before waiting on the export, so they are
                        // applied while the model is still being exported; a null session skips
                        // the call.
                        using (ISunLocationSession sunAccess = renderService.RequestSunAndLocationApiAccess())
                            sunAccess?.SetSunAndLocation(shadowInfo);

                        using (CameraApiAccess cameraAccess = renderService.RequestCameraApiAccess())
                            cameraAccess?.SetCamera(cameraParams, CameraUpdateMode.Immediate);

                        // Blocks until the preview material export has produced previewPositions
                        // or the run is cancelled; sceneInstance is also assigned by then, since
                        // ExportModel runs before sunReady.Set.
                        if (WaitHandle.WaitAny(new WaitHandle[] { sunReady, cancelSource.Token.WaitHandle }) != 0)
                            return;
                        // Checks without blocking whether final materials already exist; if so,
                        // the scene is built with them at once and the preview round is skipped.
                        isFinal = renderFinished.WaitOne(TimeSpan.Zero);
                        sceneUpdater.UpdateScene(sceneInstance, isFinal ? finalPositions : previewPositions, isFinal);
                        if (!isFinal)
                        {
                            // Lets frames render with preview materials before the final ones are
                            // swapped in.
                            WaitForFrames();
                            // Waits for finalPositions; if the export is cancelled or throws,
                            // the cancellation token releases this task instead.
                            if (WaitHandle.WaitAny(new WaitHandle[] { renderFinished, cancelSource.Token.WaitHandle }) != 0)
                                return;
                            sceneUpdater.UpdateMaterials(finalPositions);
                        }

                        WaitForFrames();
                    }
                    catch (Exception ex)
                    {
                        // A failure after a successful start cancels the calling thread's exports,
                        // stops the renderer and is reported, not rethrown, since nothing awaits
                        // this task.
                        cancelSource.Cancel();
                        renderService.Stop();
                        errorLogger.ReportError(new Exception(StringTable.GetString2(11748), ex));
                    }
                }
                finally
                {
                    // Runs on every exit of the task, including early returns on cancellation, so
                    // EndBusy always pairs with the BeginBusy above.
                    renderService.EltadorStopped -= onEltadorStopped;
                    busyIndicator.EndBusy();
                }
            });
            stopwatch.Start();
            // Progress bands shift by 5 until the start attempt ends and by 10 afterwards; each
            // callback reads the current value. With 10, model export maps to 10–50, preview
            // materials to 50–60 and final materials to 60–100, so 3 of 4 final items shows
            // 3*40/4+10+50 = 90. With 5 the top is 95, matching the waiting notice below.
            int progressOffset = 5;
            Task.Run(() =>
            {
                renderDone.WaitOne();
                progressOffset = 10;
            });
            try
            {
                // Receives the shared token so the export can observe a renderer stop or a failed
                // start; an OperationCanceledException is swallowed below.
                sceneInstance = sceneExporter.ExportModel(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 40 / t.Item2 + progressOffset, StringTable.GetString2(7052)), NotificationTypes.NotificationKind.Progress), true, cancelSource.Token);
                progress.ShowNotification(NotificationTypes.NotificationFactory.Create(progressOffset + 40, StringTable.GetString2(6742)), NotificationTypes.NotificationKind.Status);
                previewPositions = materialExporter.ExportMaterials(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 10 / t.Item2 + progressOffset + 40, StringTable.GetString2(6742)), NotificationTypes.NotificationKind.Progress));
                // Must follow both ExportModel and the preview export, because the background task
                // reads sceneInstance and previewPositions as soon as this is set.
                sunReady.Set();
                progress.ShowNotification(NotificationTypes.NotificationFactory.Create(progressOffset + 50, StringTable.GetString2(6783)), NotificationTypes.NotificationKind.Status);
                finalPositions = materialExporter.ExportMaterialsAsync(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 40 / t.Item2 + progressOffset + 50, StringTable.GetString2(6783)), NotificationTypes.NotificationKind.Progress), cancelSource.Token);
                // Set before the context and library are updated, so the background task can swap
                // materials while these calls run.
                renderFinished.Set();
                exportContext.SetRootInstance(sceneInstance);
                materialLibrary.SetMaterials(finalPositions);
                Log.Info(logger, string.Format(StringTable.GetString2(6822), stopwatch.ElapsedMilliseconds));
                // If the start attempt hasn't ended yet, the 95% notice is shown and
                // WaitHelper.WaitWithMessagePump waits on renderDone before 100% is shown.
                if (!renderDone.WaitOne(0))
                {
                    progress.ShowNotification(NotificationTypes.NotificationFactory.Create(95, StringTable.GetString2(6869)), NotificationTypes.NotificationKind.Status);
                    WaitHelper.WaitWithMessagePump(renderDone);
                    progress.ShowNotification(NotificationTypes.NotificationFactory.Create(100, StringTable.GetString2(6910)), NotificationTypes.NotificationKind.Status);
                }
                else
                {
                    progress.ShowNotification(NotificationTypes.NotificationFactory.Create(100, StringTable.GetString2(6941)), NotificationTypes.NotificationKind.Status);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not treated as an error: the method returns normally unless the
                // start attempt stored an exception.
                cancelSource.Cancel();
            }
            catch
            {
                // On any other export failure, a separate task stops the renderer only after its
                // start attempt has ended, so the rethrow is not delayed.
                cancelSource.Cancel();
                Task.Run(() =>
                {
                    renderDone.WaitOne();
                    renderService.Stop();
                });
                throw;
            }
            if (error != null)
            {
                throw new Exception(StringTable.GetString2(6974), error);
            }
        }

        /// <summary>
        /// Unlike RenderShadows, neither path calls renderService.Start; the renderer only receives
        /// the scene, sun and camera.
        /// </summary>
        public void PrepareShadows(SketchupModel model, IStatusMessage progress)
        {
            if (RunSynchronously)
            {
                PrepareShadowsSync(model);
                return;
            }
            PrepareShadowsInBackground(model, progress);
        }

        /// <summary>
        /// Does everything on the calling thread with no progress reporting and no preview round.
        /// The scene is built once with isFinal true and is updated before the sun and camera are
        /// set.
        /// </summary>
        private void PrepareShadowsSync(SketchupModel model)
        {
            Log.Info(logger, StringTable.GetString2(7021));
            busyIndicator.BeginBusy();

            var stopwatch1 = Stopwatch.StartNew();
            var cameraParams = cameraMath.GetCameraParams(model.ActiveView);
            var cullingPlane = locationBuilder.BuildSolarContext(model.ShadowInfo);
            // A default token can't be cancelled, so this export either completes or throws.
            var rootInstance = sceneExporter.ExportModel(model, null, true, new CancellationToken());
            var dictionary = materialExporter.ExportMaterialsAsync(model, null, CancellationToken.None);
            exportContext.SetRootInstance(rootInstance);
            materialLibrary.SetMaterials(dictionary);
            Log.Info(logger, string.Format(StringTable.GetString2(6822), stopwatch1.ElapsedMilliseconds));

            sceneUpdater.UpdateScene(exportContext.RootInstance, dictionary, true);
            using (ISunLocationSession apiAccess1 = renderService.RequestSunAndLocationApiAccess())
                apiAccess1?.SetSunAndLocation(cullingPlane);

            using (CameraApiAccess apiAccess2 = renderService.RequestCameraApiAccess())
                apiAccess2?.SetCamera(cameraParams, CameraUpdateMode.Immediate);

            WaitForFrames();
            busyIndicator.EndBusy();
        }

        /// <summary>
        /// Returns once the final material export is done; the busy indicator stays on until the
        /// background task finishes applying materials.
        /// </summary>
        private void PrepareShadowsInBackground(SketchupModel model, IStatusMessage progress)
        {
            Log.Info(logger, StringTable.GetString2(7021));
            busyIndicator.BeginBusy();

            var renderFinished = new ManualResetEvent(false);
            var stopwatch1 = Stopwatch.StartNew();
            var cameraParams = cameraMath.GetCameraParams(model.ActiveView);
            progress.ShowNotification(NotificationTypes.NotificationFactory.Create(0, StringTable.GetString2(7052)), NotificationTypes.NotificationKind.Status);
            var shadowInfo = locationBuilder.BuildSolarContext(model.ShadowInfo);
            // Model export maps to 0–50 and preview materials to 50–60, so 1 of 2 model items
            // shows 1*50/2 = 25.
            var sceneInstance = sceneExporter.ExportModel(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 50 / t.Item2, StringTable.GetString2(7052)), NotificationTypes.NotificationKind.Progress), true, new CancellationToken());
            progress.ShowNotification(NotificationTypes.NotificationFactory.Create(50, StringTable.GetString2(6742)), NotificationTypes.NotificationKind.Status);
            var previewPositions = materialExporter.ExportMaterials(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 10 / t.Item2 + 50, StringTable.GetString2(6742)), NotificationTypes.NotificationKind.Progress));
            Dictionary<MaterialKey, MaterialExportResult> finalPositions = null;
            var finalExported = false;
            // Started after the preview export, so the renderer shows preview materials while the
            // final export runs on the calling thread.
            Task.Run(() =>
            {
                exportContext.SetRootInstance(sceneInstance);
                sceneUpdater.UpdateScene(exportContext.RootInstance, previewPositions, false);
                using (ISunLocationSession apiAccess1 = renderService.RequestSunAndLocationApiAccess())
                    apiAccess1?.SetSunAndLocation(shadowInfo);

                using (CameraApiAccess apiAccess2 = renderService.RequestCameraApiAccess())
                    apiAccess2?.SetCamera(cameraParams, CameraUpdateMode.Immediate);

                WaitForFrames();
                // finalExported is written before renderFinished is set, so after this wait it
                // tells whether the final export succeeded.
                renderFinished.WaitOne();
                if (!finalExported)
                {
                    busyIndicator.EndBusy();
                    return;
                }
                materialLibrary.SetMaterials(finalPositions);
                sceneUpdater.UpdateMaterials(finalPositions);
                WaitForFrames();
                busyIndicator.EndBusy();
            }).ContinueWith(task =>
            {
                // A fault is reported, not rethrown, since nothing awaits this continuation.
                if (task.IsFaulted)
                    errorLogger.ReportError(new AggregateException(StringTable.GetString2(11748), task.Exception?.InnerExceptions));
            });
            progress.ShowNotification(NotificationTypes.NotificationFactory.Create(60, StringTable.GetString2(6783)), NotificationTypes.NotificationKind.Status);
            try
            {
                // Final materials map to 60–100, so 2 of 4 items shows 2*40/4+60 = 80.
                finalPositions = materialExporter.ExportMaterialsAsync(model, t => progress.ShowNotification(NotificationTypes.NotificationFactory.Create(t.Item1 * 40 / t.Item2 + 60, StringTable.GetString2(6783)), NotificationTypes.NotificationKind.Progress), CancellationToken.None);
                finalExported = true;
                progress.ShowNotification(NotificationTypes.NotificationFactory.Create(100, StringTable.GetString2(6941)), NotificationTypes.NotificationKind.Status);
            }
            finally
            {
                // If ExportMaterialsAsync throws, the event is still set and the background task
                // ends the busy indicator while the exception propagates to the caller.
                renderFinished.Set();
            }
            Log.Info(logger, string.Format(StringTable.GetString2(6822), stopwatch1.ElapsedMilliseconds));
        }

        /// <summary>
        /// Passes a frame count of 2 to the renderer's wait call, on the instance from the same
        /// access session; when RequestApiAccess returns null, the method returns without waiting.
        /// </summary>
        private void WaitForFrames()
        {
            using (ApiAccess apiAccess = renderService.RequestApiAccess())
                apiAccess?.Api.Eltador_WaitForNumFramesRendered(apiAccess.Instance, 2UL);
        }
    }
}
