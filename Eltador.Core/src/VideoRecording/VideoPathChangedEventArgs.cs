/*
 * Describes one change to the video path as a collection-change action plus the affected keyframe
 * index. The index is -1 when no single position applies, as for Reset.
 */
using System;
using System.Collections.Specialized;

namespace Eltador.VideoRecording
{
    public class VideoPathChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedAction Action { get; }
        public int Index { get; }

        public VideoPathChangedEventArgs(NotifyCollectionChangedAction action, int index = -1)
        {
            Action = action;
            Index = index;
        }
    }
}
