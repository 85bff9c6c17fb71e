using GlmSharp;
using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Converts altitude and azimuth into a direction vector for the renderer.
    /// </summary>
    public class ExplicitSunPosition
    {
        /// <summary>
        /// Altitude in radians. 0 is looking horizontally, Pi / 2 is vertically down. 
        /// </summary>
        public double Altitude { get; set; }
        /// <summary>
        /// Azimuth in radians. 3/2 Pi is North, Pi is East, Pi / 2 is South and 0 or no rotation is West. Note that the renderer rotates the directional sunlight vectors opposite to the direction specified here.
        /// </summary>
        public double Azimuth { get; set; }

        /// <summary>
        /// Tilts by altitude around X, then turns around Y by 2π minus azimuth minus northAngle,
        /// and applies this to -Z. With altitude 0, azimuth 3π/2 and northAngle 0 the Y angle is
        /// π/2.
        /// </summary>
        public vec3 ToSunVector(double northAngle)
        {
            var altitudeRotation = mat4.RotateX((float)Altitude);
            var yAngle = 2 * System.Math.PI  - Azimuth - northAngle;
            var azimuthRotation = mat4.RotateY((float)yAngle);
            var rotation = azimuthRotation * altitudeRotation;
            // -Z is the unrotated sun direction; w is 0, so only rotation applies.
            var sunVector = -vec4.UnitZ;
            return (rotation * sunVector).xyz;
        }
    }
}
