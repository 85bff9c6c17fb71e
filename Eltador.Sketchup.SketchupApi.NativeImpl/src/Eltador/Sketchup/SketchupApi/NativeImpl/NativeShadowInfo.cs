/*
 * Exposes a model's shadow settings by reading named values from a native shadow-info handle. Each
 * property fetches its key afresh through GetValue and unboxes the result to the expected type.
 * The time is stored as whole seconds and converted to a DateTime.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public class NativeShadowInfo : NativeEntity, IShadowInfo
    {
        private readonly SUShadowInfoRef _handle;

        public NativeShadowInfo(NativeSketchupModel model, SUShadowInfoRef handle, IEntity parent)
            : base(model, default, parent)
        {
            _handle = handle;
        }

        public double Latitude => (double) GetValue("Latitude");
        public double Longitude => (double) GetValue("Longitude");
        public double NorthAngle => (double) GetValue("NorthAngle");
        public dvec3 SunDirection => (dvec3) GetValue("SunDirection");
        public DateTime ShadowTime
        {
            get {
                long time;
                var value = GetValue("ShadowTime_time_t");
                // The native value may box either a long or an int, so both are widened to long;
                // any other type throws.
                switch (value)
                {
                    case long l:
                        time = l;
                        break;
                    case int i:
                        time = i;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Seconds are added to the Unix epoch with no time zone applied, giving
                // DateTimeKind.Unspecified; for example 3600 yields one hour past the epoch.
                return new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(time);
            }
            set => throw new NotSupportedException();
        }

        public double TimeZoneOffset => (double) GetValue("TZOffset");

        public bool DisplayShadows
        {
            get => (bool) GetValue("DisplayShadows");
            set => throw new NotSupportedException();
        }

        public void AddObserver(IShadowInfoObserver observer)
        {
        }

        public void RemoveObserver(IShadowInfoObserver observer)
        {
        }

        /// <summary>
        /// The callers' unboxing casts throw InvalidCastException when the stored type differs from
        /// the one they request.
        /// </summary>
        private object GetValue(string key)
        {
            return _handle.GetValue(key).ToObject();
        }
    }
}
