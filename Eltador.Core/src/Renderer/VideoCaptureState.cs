/*
 * Keeps one video path per open CAD document and keeps the renderer's video editor showing the
 * path of the active document. Edits made in the editor are copied back into the entry of the
 * active document. When the active document changes or the renderer starts, that document's stored
 * path is sent to the editor. Preview and export are tracked by occupying and releasing the
 * matching CaptureStates on the shared API capture state, and its changes are passed on as
 * IsExporting, IsPreviewing and IsAvailable notifications. Closing a document raises
 * RemovingVideoPath and then drops that document's entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Eltador.Cad.Documents;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.VideoRecording;

namespace Eltador.Renderer
{
    using Commands = Eltador.Localization.Commands;

    public class VideoCaptureState : ObservableObject, ICaptureState
    {
        private readonly IEltadorInstance _instance;
        private readonly IApiCaptureState _apiCaptureState;
        private readonly IRendererWindowInteractionProvider _rendererWindowInteractionProvider;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IVideoEditor _videoEditor;

        /// <summary>
        /// Concurrent map from document to its path; outside code sees it only through the
        /// read-only VideoPaths wrapper, which shows its live contents.
        /// </summary>
        private readonly ConcurrentDictionary<ICadDocument, VideoPath> _videoPaths;

        public event EventHandler<DocumentChangedEventArgs> RemovingVideoPath;
        public ICadDocument SourceDocument => _rendererActiveDocumentObserver.Source;

        public bool IsAvailable => _apiCaptureState.IsAvailable;

        /// <summary>
        /// This state has no single running flag; callers use IsExporting or IsPreviewing.
        /// </summary>
        bool ICaptureState.IsRunning => throw new NotSupportedException();
        public bool IsExporting => _apiCaptureState.State == CaptureStates.CaptureVideo;
        public bool IsPreviewing => _apiCaptureState.State == CaptureStates.PreviewVideo;

        /// <summary>
        /// False both when there is no active path and when the path has fewer than two keyframes.
        /// </summary>
        public bool HasValidPath => ActiveVideoPath?.IsValid ?? false;

        public VideoCaptureState(
            IEltadorInstance instance,
            IApiCaptureState apiCaptureState,
            ICadDocuments documents,
            IRendererWindowInteractionProvider rendererWindowInteractionProvider,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            IVideoEditor videoEditor)
        {
            _instance = instance;
            _apiCaptureState = apiCaptureState;
            _rendererWindowInteractionProvider = rendererWindowInteractionProvider;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _videoEditor = videoEditor;

            _videoEditor.PreviewStarted += VideoEditor_OnPreviewStarted;
            _videoEditor.PreviewStopped += VideoEditor_OnPreviewStopped;
            _videoEditor.PathChanged += VideoEditor_OnPathChanged;
            _videoEditor.PathPropertiesChanged += VideoEditor_PathPropertiesChanged;

            _videoPaths = new ConcurrentDictionary<ICadDocument, VideoPath>();
            VideoPaths = new ReadOnlyDictionary<ICadDocument, VideoPath>(_videoPaths);

            _apiCaptureState.PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(IApiCaptureState.State):
                        RaisePropertyChanged(nameof(IsExporting));
                        RaisePropertyChanged(nameof(IsPreviewing));
                        break;

                    case nameof(IsAvailable):
                        RaisePropertyChanged(nameof(IsAvailable));
                        break;
                }
            };

            // Paths stored while the renderer was not running were never sent to the editor, so
            // they are sent once it starts.
            _instance.EltadorStarted += (sender, args) =>
            {
                UpdateActiveVideoPath();
            };

            // Reacts to any property change on the observer and sends the current source
            // document's path.
            _rendererActiveDocumentObserver.PropertyChanged += (a, b) =>
            {
                UpdateActiveVideoPath();
            };

            documents.DocumentClosed += DocumentsProviderOnDocumentClosed;
        }

        private void VideoEditor_OnPathChanged(object sender, VideoPathChangedEventArgs e)
        {
            // A Reset change marks the path as Modified; any other collection change marks it
            // Clean.
            var state = e.Action == NotifyCollectionChangedAction.Reset
                ? VideoPathState.Modified
                : VideoPathState.Clean;

            UpdateActiveVideoPath(state);
        }

        private void VideoEditor_PathPropertiesChanged(object sender, EventArgs e)
        {
            UpdateActiveVideoPath(VideoPathState.Modified);
        }

        /// <summary>
        /// Copies the editor's keyframe count and path data into the active document's entry. An
        /// existing VideoPath object is updated in place instead of replaced, so anyone bound to it
        /// gets the property changes. Does nothing when there is no active document.
        /// </summary>
        private void UpdateActiveVideoPath(VideoPathState state)
        {
            var activeDocument = SourceDocument;
            if (activeDocument is null)
            {
                return;
            }

            var keyframeCount = _videoEditor.GetVideoPathkeyframeCount();
            var pathData = _videoEditor.GetVideoPath();

            _videoPaths.AddOrUpdate(activeDocument,
                (d) =>
                {
                    return new VideoPath(d, pathData, keyframeCount, state);
                },
                (d, vp) =>
                {
                    vp.KeyframeCount = keyframeCount;
                    vp.Data = pathData;
                    vp.State = state;
                    return vp;
                });

            OnDocumentPathChanged(activeDocument);
        }

        private void VideoEditor_OnPreviewStarted(object sender, EventArgs e)
        {
            // A preview is only recorded when the capture state is free; otherwise the preview
            // runs without occupying it.
            if (IsAvailable)
            {
                _apiCaptureState.Occupy(CaptureStates.PreviewVideo);
            }
        }

        private void VideoEditor_OnPreviewStopped(object sender, EventArgs e)
        {
            _apiCaptureState.Release(CaptureStates.PreviewVideo);
        }

        /// <summary>
        /// Sends the source document's stored path to the editor. Any failure becomes an
        /// acknowledgment dialog naming the document, and ActiveVideoPath change is raised in both
        /// cases.
        /// </summary>
        protected void UpdateActiveVideoPath()
        {
            var document = SourceDocument;
            try
            {
                SendVideoPathState(document);
            }
            catch
            {
                _rendererWindowInteractionProvider.RequestAcknowledgment(
                    Commands.VideoLoadPath_Title,
                    string.Format(Commands.VideoLoadPath_Error_InvalidPath, document.Name),
                    DialogSeverity.None);
            }

            RaisePropertyChanged(nameof(ActiveVideoPath));
        }

        private void DocumentsProviderOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            var document = e.Document;

            // Raised before removal so handlers can still read the closing document's entry.
            RemovingVideoPath?.Invoke(this, new DocumentChangedEventArgs(document));
            _videoPaths.TryRemove(document, out _);

            OnDocumentPathChanged(document);
            // The entry is already gone here, so the editor is sent null data and its path is
            // cleared.
            if (document == SourceDocument)
            {
                SendVideoPathState(document);
            }
        }

        private void OnDocumentPathChanged(ICadDocument document)
        {
            if (document == SourceDocument)
            {
                RaisePropertyChanged(nameof(ActiveVideoPath));
            }
        }

        /// <summary>
        /// Stores serialized path data for a document and sends it to the editor when the renderer
        /// is running. A new entry starts with keyframe count -1 (not valid) and Loading state. An
        /// existing entry only gets new data and keeps its count and state. If sending throws, the
        /// document's entry is removed, new or not, and the exception is rethrown.
        /// </summary>
        public void LoadVideoPath(ICadDocument document, byte[] data)
        {
            _videoPaths.AddOrUpdate(
                document,
                (d) =>
                {
                    return new VideoPath(document, data, -1, VideoPathState.Loading);
                },
                (d, vp) =>
                {
                    vp.Data = data;
                    return vp;
                });

            try
            {
                SendVideoPathState(document);
            }
            catch
            {
                _videoPaths.TryRemove(document, out _);
                throw;
            }

            OnDocumentPathChanged(document);
        }

        private void SendVideoPathState(ICadDocument document)
        {
            // While the renderer is not running nothing is sent; the EltadorStarted handler sends
            // it later.
            if (!_instance.IsRunning)
            {
                return;
            }

            VideoPath videoPath = null;
            if (document != null)
            {
                VideoPaths.TryGetValue(document, out videoPath);
            }
            // Null data, for no document or no entry, clears the editor's path.
            _videoEditor.SetVideoPath(videoPath?.Data);
        }

        public IReadOnlyDictionary<ICadDocument, VideoPath> VideoPaths { get; }

        /// <summary>
        /// The path of the current source document, or null when there is no source document or no
        /// entry for it.
        /// </summary>
        public VideoPath ActiveVideoPath
        {
            get
            {
                var document = SourceDocument;
                if (document is null)
                    return null;

                VideoPaths.TryGetValue(document, out var videoPath);
                return videoPath;
            }
        }

        /// <summary>
        /// Occupies the capture state for video export; Stop releases the same state.
        /// </summary>
        public virtual void Start()
        {
            _apiCaptureState.Occupy(CaptureStates.CaptureVideo);
        }

        public void Stop()
        {
            _apiCaptureState.Release(CaptureStates.CaptureVideo);
        }
    }
}
