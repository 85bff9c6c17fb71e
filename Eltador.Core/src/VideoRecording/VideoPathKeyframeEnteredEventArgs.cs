/*
 * Carries the index of the video path keyframe that was entered.
 */
using System;

namespace Eltador.VideoRecording
{
    public class VideoPathKeyframeEnteredEventArgs : EventArgs
    {
        public int EnteredIndex { get; }

        public VideoPathKeyframeEnteredEventArgs(int index)
        {
            EnteredIndex = index;
        }
    }
}
