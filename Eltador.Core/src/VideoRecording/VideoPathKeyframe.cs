/*
 * Wraps a renderer keyframe and maps its -1 "unset" markers to null, while converting seconds and
 * hours to TimeSpan in both directions. Values set here go straight into the wrapped keyframe, and
 * GetRenderingApiKeyFrame returns it for the renderer. The Effective properties return the
 * keyframe's effective values without the unset check.
 */
using System;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.VideoRecording
{
    public class VideoPathKeyframe
    {
        /// <summary>
        /// A real value of exactly -1 cannot be stored: setting FieldOfView to -1 reads back as
        /// null.
        /// </summary>
        private const float InternalUnsetValue = -1f;

        private Keyframe _keyframe = Keyframe.INVALID;

        public VideoPathKeyframe(Keyframe keyframe, int index = -1)
        {
            _keyframe = keyframe;
            Index = index;
        }

        public VideoPathKeyframe() { }

        public int Index { get; private set; }

        /// <summary>
        /// The getter builds a new KeyframeCamera from position and look-at, so changing the
        /// returned object does not touch the keyframe; assign it back through the setter.
        /// </summary>
        public KeyframeCamera CameraConfiguration
        {
            get => new KeyframeCamera(_keyframe.Position, _keyframe.LookAt);
            set
            {
                _keyframe.Position = value.Position;
                _keyframe.LookAt = value.LookAt;
            }
        }

        public TimeSpan? Timestamp
        {
            get => _keyframe.Timestamp == InternalUnsetValue ? null : TimeSpan.FromSeconds(_keyframe.Timestamp);
            // Stored as float seconds, so 2.5 s becomes 2.5f, and very fine fractions lose
            // precision.
            set => _keyframe.Timestamp = value.HasValue ? (float)value.Value.TotalSeconds : InternalUnsetValue;
        }

        public TimeSpan EffectiveTimestamp => TimeSpan.FromSeconds(_keyframe.EffectiveTimestamp);

        public TimeSpan? TimeOfDay
        {
            get => GetTimeSpanFromTimeOfDayFloat(_keyframe.TimeOfDay);
            // Stored as float hours, so 13:30 becomes 13.5f; reading converts back through
            // RendererTimeConverter.
            set => _keyframe.TimeOfDay = value.HasValue ? (float)value.Value.TotalHours : InternalUnsetValue;
        }

        public TimeSpan? EffectiveTimeOfDay => GetTimeSpanFromTimeOfDayFloat(_keyframe.EffectiveTimeOfDay);

        /// <summary>
        /// Shared by TimeOfDay and EffectiveTimeOfDay, so an effective time of day can also be null
        /// when it holds -1.
        /// </summary>
        private static TimeSpan? GetTimeSpanFromTimeOfDayFloat(float timeOfDay)
            => timeOfDay == InternalUnsetValue ? null : RendererTimeConverter.ConvertFromHour(timeOfDay);

        public float? FieldOfView
        {
            get => _keyframe.FieldOfView == InternalUnsetValue ? null : _keyframe.FieldOfView;
            set => _keyframe.FieldOfView = value ?? InternalUnsetValue;
        }

        public float EffectiveFieldOfView => _keyframe.EffectiveFieldOfView;

        public float? FocalDistance
        {
            get => _keyframe.FocalDistance == InternalUnsetValue ? null : _keyframe.FocalDistance;
            set => _keyframe.FocalDistance = value ?? InternalUnsetValue;
        }

        public float EffectiveFocalDistance => _keyframe.EffectiveFocalDistance;

        public Keyframe GetRenderingApiKeyFrame() => _keyframe;
    }
}
