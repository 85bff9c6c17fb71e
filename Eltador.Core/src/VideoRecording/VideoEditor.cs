/*
 * Wraps the renderer's video editor and capture APIs as a keyframe path editor. Each operation
 * opens an API scope, fetches the needed API or throws, makes the call and usually waits for a
 * rendered frame so the change is visible before returning. Edits made through the class raise
 * PathChanged with a collection-change action and index. Keyframes created or entered
 * interactively in the viewport arrive through native callbacks, which are posted to the
 * dispatcher before they raise the same events. Callback subscriptions are registered on every
 * engine start and disposed on stop, and preview completion is raised on the caller's
 * synchronization context when one exists.
 */
using Eltador.Execution;
using Eltador.Renderer;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Keyframe = Eltador.RendererApi.Keyframe;

namespace Eltador.VideoRecording
{
    public class VideoEditor : IVideoEditor
    {
        private readonly IDispatcher _dispatcher;
        private readonly IEltadorInstance _eltadorInstance;

        public event EventHandler<VideoPathChangedEventArgs> PathChanged;
        public event EventHandler<EventArgs> PathPropertiesChanged;

        public event EventHandler<VideoPathKeyframeEnteredEventArgs> KeyframeEntered;

        public event EventHandler<EventArgs> PreviewStarted;
        public event EventHandler<PreviewStoppedEventArgs> PreviewStopped;

        /// <summary>
        /// Holds the handles returned when registering native callbacks. The list is filled on
        /// engine start and emptied on stop, and it is also the lock object that keeps those two
        /// handlers from interleaving.
        /// </summary>
        private readonly List<IDisposable> _disposableSubscriptions = new List<IDisposable>();

        public VideoEditor(IDispatcher dispatcher, IEltadorInstance eltadorInstance)
        {
            _dispatcher = dispatcher;
            _eltadorInstance = eltadorInstance;

            // Callback registration and teardown follow the engine lifecycle through these two
            // events, not the lifetime of this object.
            _eltadorInstance.EltadorStarted += EltadorInstance_OnEltadorStarted;
            _eltadorInstance.EltadorStopped += EltadorInstance_OnEltadorStopped;
        }

        private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                lock (_disposableSubscriptions)
                {
                    apiScope.TryGetVideoEditorApi(out var videoEditorApi);

                    // Each registration yields a disposable subscription, which is stored so the
                    // stop handler can dispose it later.
                    videoEditorApi.RegisterOnKeyframeCreatedInteractivelyCallback(
                        OnKeyframeCreatedInteractively, out var keyframeCreatedSubscription);
                    _disposableSubscriptions.Add(keyframeCreatedSubscription);

                    videoEditorApi.RegisterOnKeyframeEnteredInteractivelyCallback(
                        OnKeyframeEnteredInteractively, out var keyframeEnteredSubscription);
                    _disposableSubscriptions.Add(keyframeEnteredSubscription);
                }
            }
        }

        private void EltadorInstance_OnEltadorStopped(object sender, EventArgs e)
        {
            lock (_disposableSubscriptions)
            {
                // Disposes every stored handle and then clears the list. The next start therefore
                // begins empty, and a repeated stop finds nothing to dispose twice.
                _disposableSubscriptions.ForEach(d => d.Dispose());
                _disposableSubscriptions.Clear();
            }
        }

        /// <summary>
        /// The renderer passes an unsigned index, which is cast to int inside the dispatched work.
        /// Both events fire asynchronously after this method returns. For example, index 3 raises
        /// PathChanged(Add, 3) and then KeyframeEntered(3), in that order.
        /// </summary>
        private void OnKeyframeCreatedInteractively(uint createdKeyframeIndex)
        {
            _dispatcher.InvokeAsync(() =>
            {
                int index = (int)createdKeyframeIndex;
                OnPathChanged(NotifyCollectionChangedAction.Add, index);
                KeyframeEntered?.Invoke(this, new VideoPathKeyframeEnteredEventArgs(index));
            });
        }

        /// <summary>
        /// Unlike creation, entering a keyframe changes no path contents, so only KeyframeEntered
        /// is raised, again through the dispatcher.
        /// </summary>
        private void OnKeyframeEnteredInteractively(uint enteredKeyframeIndex)
        {
            _dispatcher.InvokeAsync(() =>
            {
                KeyframeEntered?.Invoke(this, new VideoPathKeyframeEnteredEventArgs((int)enteredKeyframeIndex));
            });
        }

        /// <summary>
        /// Any entered keyframe is left and rendered out before the path is replaced, and a second
        /// frame wait lets the new path be evaluated. The result is checked only after that wait,
        /// so a rejected path throws without raising Reset.
        /// </summary>
        public void SetVideoPath(byte[] pathBytes)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.LeaveKeyframe();
                WaitTillEvaluation(apiScope);

                var result = videoEditorApi.SetVideopath(pathBytes);
                WaitTillEvaluation(apiScope);

                if (result != EltadorResult.SUCCESS)
                    throw new EltadorRendererException(result, "Unable to set video path");
            }
            // Reset is raised with index -1 outside the scope, because the whole keyframe list may
            // have changed.
            OnPathChanged(NotifyCollectionChangedAction.Reset);
        }

        public byte[] GetVideoPath()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                GetVideoEditorApiOrThrow(apiScope).GetVideopath(out var path);
                return path;
            }
        }

        public void ClearVideoPath()
        {
            // Clears the path through SetVideoPath with a zero-length array, so clearing also
            // leaves the entered keyframe and raises Reset.
            SetVideoPath(new byte[0]);
        }

        public VideoPathProperties GetVideoPathProperties()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                GetVideoEditorApiOrThrow(apiScope).GetVideoPathParameters(out var pathParams);
                return new VideoPathProperties(pathParams);
            }
        }

        public void SetVideoPathProperties(VideoPathProperties videoPathProperties)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                // Converts the properties to the rendering API's parameter struct, which the API
                // takes by ref. PathPropertiesChanged fires only after the scope closes and the
                // frame wait has finished.
                var pathParams = videoPathProperties.GetRenderingApiVidepPathParams();
                videoEditorApi.SetVideoPathParameters(ref pathParams);
                WaitTillEvaluation(apiScope);
            }
            PathPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetVideoPathkeyframeCount()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                GetVideoEditorApiOrThrow(apiScope).GetVideoPathKeyframeCount(out var count);
                // The API's count is cast to int for callers.
                return (int)count;
            }
        }

        /// <summary>
        /// Each call opens its own scope. The returned keyframe carries the requested index, which
        /// later update, delete and enter calls use to address it.
        /// </summary>
        public VideoPathKeyframe GetVideoPathkeyframeAt(int index)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.GetKeyframeAt(index, out var keyframe);
                return new VideoPathKeyframe(keyframe, index);
            }
        }

        /// <summary>
        /// Reads the count and every keyframe inside one API scope instead of opening a scope per
        /// keyframe as GetVideoPathkeyframeAt does. Each item records its loop position as its
        /// Index, so an empty path yields an empty list.
        /// </summary>
        public List<VideoPathKeyframe> GetVideoPathKeyframes()
        {
            var result = new List<VideoPathKeyframe>();
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.GetVideoPathKeyframeCount(out var count);
                for (int i = 0; i < count; i++)
                {
                    videoEditorApi.GetKeyframeAt(i, out var keyframe);
                    result.Add(new VideoPathKeyframe(keyframe, i));
                }
            }
            return result;
        }

        public void InsertNewKeyframeAt(VideoPathKeyframe keyframe, int index)
        {
            int resultingIndex = index;
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                var renderingApiKeyframe = keyframe.GetRenderingApiKeyFrame();
                videoEditorApi.CreateKeyframe(ref renderingApiKeyframe, index);
                WaitTillEvaluation(apiScope);

                // For an append, the real position is read back after the frame wait as count
                // minus one. For example, if the path holds 4 keyframes afterwards, Add is
                // reported at index 3. A non-negative index is reported exactly as passed.
                if (index < 0)
                {
                    // If index is < 0, then always add to end.
                    videoEditorApi.GetVideoPathKeyframeCount(out var newCount);
                    resultingIndex = (int)newCount - 1;
                }
            }
            OnPathChanged(NotifyCollectionChangedAction.Add, resultingIndex);
        }

        public void UpdateKeyframe(VideoPathKeyframe keyframe)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                var renderingKeyframe = keyframe.GetRenderingApiKeyFrame();
                // The target is addressed by the keyframe's stored Index, and PathChanged reports
                // Replace at that same index.
                videoEditorApi.UpdateKeyframe(ref renderingKeyframe, keyframe.Index);
                WaitTillEvaluation(apiScope);
            }
            OnPathChanged(NotifyCollectionChangedAction.Replace, keyframe.Index);
        }

        public void DeleteKeyframe(VideoPathKeyframe keyframe)
        {
            // Deletes by the keyframe's stored Index, not by identity.
            DeleteKeyframeAt(keyframe.Index);
        }

        public void DeleteKeyframeAt(int index)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                // If any keyframe is entered, it is left before deleting, whether or not it is the
                // one being removed. LeaveEnteredKeyframe opens its own scope while this one is
                // still open.
                videoEditorApi.GetEnteredKeyframe(out var enteredKeyframeIndex);
                if (enteredKeyframeIndex != -1)
                    LeaveEnteredKeyframe();

                videoEditorApi.DeleteKeyframeAt(index);
                WaitTillEvaluation(apiScope);
            }
            // Remove is reported at the index that was passed in, after the frame wait.
            OnPathChanged(NotifyCollectionChangedAction.Remove, index);
        }

        /// <summary>
        /// Returns true when a keyframe is entered. An InvalidOperationException during the lookup
        /// counts as none entered.
        /// </summary>
        public bool CheckHasEntereKeyframe()
            => TryGetEnteredKeyframeIndex(out _);

        public bool TryGetEnteredKeyframe(out VideoPathKeyframe enteredKeyframe)
        {
            if (TryGetEnteredKeyframeIndex(out var index))
            {
                // The keyframe is fetched in a second API scope, after the index lookup's scope
                // has already closed.
                enteredKeyframe = GetVideoPathkeyframeAt(index);
                return true;
            }
            else
            {
                enteredKeyframe = null;
                return false;
            }
        }

        /// <summary>
        /// The API uses -1 to mean that no keyframe is entered. An InvalidOperationException from
        /// opening the scope or from the call is swallowed and also gives index -1 and false, while
        /// other exception types propagate.
        /// </summary>
        public bool TryGetEnteredKeyframeIndex(out int index)
        {
            try
            {
                using (var apiScope = _eltadorInstance.BeginApiScope())
                {
                    GetVideoEditorApiOrThrow(apiScope).GetEnteredKeyframe(out index);
                    // -1 means no keyframe is entered
                    return index != -1;
                }
            }
            catch (InvalidOperationException)
            {
            }
            index = -1;
            return false;
        }

        public void EnterKeyframe(VideoPathKeyframe keyframe)
            => EnterKeyframeAt(keyframe.Index);

        public void EnterKeyframeAt(int index)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.EnterKeyframeAt(index);
                WaitTillEvaluation(apiScope);

                // KeyframeEntered is raised synchronously inside the open scope, after the frame
                // wait. The interactive path instead goes through the dispatcher.
                KeyframeEntered?.Invoke(this, new VideoPathKeyframeEnteredEventArgs(index));
            }
        }

        public void LeaveEnteredKeyframe()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.LeaveKeyframe();
                WaitTillEvaluation(apiScope);
            }
        }

        public void StartPreviewAt(VideoPathKeyframe keyframe)
            => StartPreviewAt(keyframe.Index);

        public void StartPreviewAt(int index = 0)
        {
            // Captures the scheduler before starting the preview: the current synchronization
            // context's scheduler if there is one, otherwise the current task scheduler.
            // PreviewStopped is later raised there.
            var scheduler = System.Threading.SynchronizationContext.Current != null
                ? System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
                : System.Threading.Tasks.TaskScheduler.Current;
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var captureApi = GetCaptureApiOrThrow(apiScope);
                captureApi.StartVideoPreview(index, -1, result =>
                {
                    // When the renderer's completion callback fires, this Task, started on the
                    // captured scheduler, raises PreviewStopped off the callback's own thread. The
                    // integer code is cast to EltadorResult.
                    new System.Threading.Tasks.Task(() => 
                        PreviewStopped?.Invoke(this, new PreviewStoppedEventArgs((EltadorResult)result))).Start(scheduler);
                });
            }
            // PreviewStarted fires after the scope closes and does not wait for a rendered frame.
            PreviewStarted?.Invoke(this, EventArgs.Empty);
        }

        public void StopPreview()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var captureApi = GetCaptureApiOrThrow(apiScope);
                // This is the same StopCapturing call that VideoExporter uses for cancellation,
                // followed by a one-frame wait.
                captureApi.StopCapturing();
                WaitTillEvaluation(apiScope);
            }
        }

        public bool GetVideoPathVisibility()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                // Unlike most members, this does not throw when the editor API is unavailable and
                // reports false instead.
                apiScope.TryGetVideoEditorApi(out var videoEditorApi);
                if (videoEditorApi != null)
                {
                    videoEditorApi.GetVideoEditorState(out var visible);
                    return visible;
                }
                else
                    return false;
            }
        }

        public void SetVideoPathVisibility(bool visible)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                videoEditorApi.SetVideoEditorState(visible);

                apiScope.TryGetWorldApi(out var worldApi);
                // Waits two frames instead of the single frame used by WaitTillEvaluation.
                worldApi.WaitForNumFramesRendered(2); // Wait for the visibility to be visibile in viewport
            }
        }

        public void SetGridlineVisiblity(bool visible)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                var videoEditorApi = GetVideoEditorApiOrThrow(apiScope);
                // There is no frame wait here, so the gridline change may not yet be rendered when
                // this returns.
                videoEditorApi.ShowGridLines(visible);
            }
        }

        // Ensures that updated data sent to the api has reached the renderer
        // and has become visible in the viewport
        private void WaitTillEvaluation(IEltadorApiScope apiScope)
        {
            // Most mutating operations call this after sending a change, so it runs while their
            // API scope is still open.
            apiScope.TryGetWorldApi(out var worldApi);
            worldApi.WaitForNumFramesRendered(1);
        }

        /// <summary>
        /// The index defaults to -1 for actions such as Reset, where no single position applies.
        /// </summary>
        private void OnPathChanged(NotifyCollectionChangedAction action, int index = -1)
        {
            PathChanged?.Invoke(this, new VideoPathChangedEventArgs(action, index)); 
        }

        private IEltadorVideoEditorApi GetVideoEditorApiOrThrow(IEltadorApiScope apiScope)
        {
            // A missing API is reported as ENGINE_NOT_INITIALIZED, giving callers one exception
            // type for an unavailable editor.
            if (!apiScope.TryGetVideoEditorApi(out var videoEditorApi))
                throw new EltadorRendererException(EltadorResult.ENGINE_NOT_INITIALIZED, "Unable to access video editor api");

            return videoEditorApi;
        }

        private IEltadorCaptureApi GetCaptureApiOrThrow(IEltadorApiScope apiScope)
        {
            if (!apiScope.TryGetCaptureApi(out var captureApi))
                throw new EltadorRendererException(EltadorResult.ENGINE_NOT_INITIALIZED, "Unable to access capture api");

            return captureApi;
        }
    }
}
