using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// A renderer field of view: the angle and the axis it is measured along.
    /// </summary>
    public readonly struct FieldOfView
    {
        public FieldOfView(double degrees, EltadorAPI.FovType type)
        {
            Degrees = degrees;
            Type = type;
        }

        /// <summary>
        /// Takes the field of view a camera carries (in radians, as SetFov writes it).
        /// </summary>
        public FieldOfView(EltadorAPI.CameraParams camera)
            : this(camera.Fov * 180.0 / Math.PI, camera.FovType)
        {
        }

        public double Degrees { get; }

        public double Radians => Degrees * Math.PI / 180.0;

        public EltadorAPI.FovType Type { get; }
    }
}
