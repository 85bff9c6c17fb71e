/*
 * Wraps renderer video path parameters and exposes the total duration as a TimeSpan stored as
 * float seconds, while the flags pass through unchanged.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.VideoRecording
{
    public class VideoPathProperties
    {
        private VideoPathParams _videoPathParams;

        public VideoPathProperties(VideoPathParams videoPathParams)
        {
            _videoPathParams = videoPathParams;
        }

        public TimeSpan TotalDuration
        {
            get => TimeSpan.FromSeconds(_videoPathParams.TotalDuration);
            // 90 seconds is stored as 90f; very fine fractions lose precision in the float.
            set => _videoPathParams.TotalDuration = (float)value.TotalSeconds;
        }

        public bool ShakyCam
        {
            get => _videoPathParams.ShakyCam;
            set => _videoPathParams.ShakyCam = value;
        }

        public bool EasingInOut
        {
            get => _videoPathParams.EasingInOut;
            set => _videoPathParams.EasingInOut = value;
        }

        public VideoPathParams GetRenderingApiVidepPathParams() => _videoPathParams;
    }
}
