using System;
using System.Collections.ObjectModel;
using Eltador.VideoRecording;

namespace Eltador.Gui.VideoRecording
{
    /// <summary>
    /// The video path as the timeline shows it: its keyframes, kept in step with the video editor,
    /// and whether a preview is playing (keyframes cannot be added meanwhile).
    /// </summary>
    public class VideoEditorViewModel : ObservableObject
    {
        private readonly IVideoEditor _videoEditor;
        private bool _isPreviewing;

        public VideoEditorViewModel(IVideoEditor videoEditor)
        {
            _videoEditor = videoEditor;
            _videoEditor.PathChanged += (sender, e) => ReloadKeyframes();
            _videoEditor.PreviewStarted += (sender, e) => IsPreviewing = true;
            _videoEditor.PreviewStopped += (sender, e) => IsPreviewing = false;
            ReloadKeyframes();
        }

        public ObservableCollection<VideoPathKeyframe> Keyframes { get; } = new ObservableCollection<VideoPathKeyframe>();

        public bool IsPreviewing
        {
            get => _isPreviewing;
            private set => SetProperty(ref _isPreviewing, value);
        }

        /// <summary>
        /// Adds a keyframe of the current camera at the given position of the path.
        /// </summary>
        public void InsertKeyframe(int index)
        {
            _videoEditor.InsertNewKeyframeAt(new VideoPathKeyframe(), index);
        }

        /// <summary>
        /// Adds a keyframe of the current camera at the end of the path.
        /// </summary>
        public void AppendKeyframe()
        {
            _videoEditor.InsertNewKeyframeAt(new VideoPathKeyframe(), -1);
        }

        private void ReloadKeyframes()
        {
            Keyframes.Clear();
            foreach (var keyframe in _videoEditor.GetVideoPathKeyframes())
            {
                Keyframes.Add(keyframe);
            }
        }
    }
}
