/*
 * Contract for editing a video path made of keyframes. Keyframes can be inserted, updated, deleted
 * and entered, either by instance or by index. The whole path can be read and written as bytes,
 * path and gridline visibility can be toggled, and a preview can be run. Changes are reported
 * through the path, property, keyframe-entered and preview events.
 */
using System;
using System.Collections.Generic;

namespace Eltador.VideoRecording
{
    public interface IVideoEditor
    {
        event EventHandler<VideoPathChangedEventArgs> PathChanged;

        event EventHandler<EventArgs> PathPropertiesChanged;

        event EventHandler<VideoPathKeyframeEnteredEventArgs> KeyframeEntered;

        event EventHandler<EventArgs> PreviewStarted;

        event EventHandler<PreviewStoppedEventArgs> PreviewStopped;

        void ClearVideoPath();

        void DeleteKeyframe(VideoPathKeyframe keyframe);

        void DeleteKeyframeAt(int index);

        bool CheckHasEntereKeyframe();

        void EnterKeyframe(VideoPathKeyframe keyframe);

        void EnterKeyframeAt(int index);

        bool GetVideoPathVisibility();

        /// <summary>
        /// The whole path is exchanged as a byte array, paired with SetVideoPath.
        /// </summary>
        byte[] GetVideoPath();

        VideoPathKeyframe GetVideoPathkeyframeAt(int index);

        int GetVideoPathkeyframeCount();

        List<VideoPathKeyframe> GetVideoPathKeyframes();

        VideoPathProperties GetVideoPathProperties();

        void InsertNewKeyframeAt(VideoPathKeyframe keyframe, int index);

        void LeaveEnteredKeyframe();

        void SetGridlineVisiblity(bool visible);

        void SetVideoPathVisibility(bool visible);

        void SetVideoPath(byte[] pathBytes);

        void SetVideoPathProperties(VideoPathProperties videoPathProperties);

        /// <summary>
        /// The index defaults to zero when omitted.
        /// </summary>
        void StartPreviewAt(int index = 0);

        void StartPreviewAt(VideoPathKeyframe keyframe);

        void StopPreview();

        /// <summary>
        /// Try pattern: the out value is only meaningful when the method returns true.
        /// </summary>
        bool TryGetEnteredKeyframe(out VideoPathKeyframe enteredKeyframe);

        bool TryGetEnteredKeyframeIndex(out int index);

        void UpdateKeyframe(VideoPathKeyframe keyframe);
    }
}
