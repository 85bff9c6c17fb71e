using System;
using Eltador.VideoRecording;

namespace Eltador.Gui.VideoRecording
{
    /// <summary>
    /// Asks a timeline filter whether a keyframe is shown; keyframes are shown unless a filter
    /// sets <see cref="Accept" /> to false.
    /// </summary>
    public class KeyframeFilterEventArgs : EventArgs
    {
        public KeyframeFilterEventArgs(VideoPathKeyframe keyframe)
        {
            Keyframe = keyframe;
        }

        public VideoPathKeyframe Keyframe { get; }

        public bool Accept { get; set; } = true;
    }
}
