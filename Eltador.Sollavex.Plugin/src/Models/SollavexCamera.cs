using GlmSharp;
using System;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Is used to transfer Sollavex camera data. Is marshalable.
    /// </summary>
    [Serializable]
    public struct SollavexCamera
    {
        /// <summary>
        /// The position of the camera.
        /// </summary>
        public readonly dvec3 Position;

        /// <summary>
        /// The direction the camera is looking at.
        /// </summary>
        public readonly dvec3 Forward;

        /// <summary>
        /// The direction of the upper border of the camera image.
        /// </summary>
        public readonly dvec3 Up;

        /// <summary>
        /// The view plane size.
        /// </summary>
        public readonly dvec2 ViewPlane;

        /// <summary>
        /// The view plane distance.
        /// </summary>
        public readonly double ViewPlaneDistance;

        /// <summary>
        /// The vectors are stored as given, without normalizing Forward or Up or checking that they
        /// are perpendicular.
        /// </summary>
        public SollavexCamera(dvec3 position, dvec3 forward, dvec3 up, dvec2 viewPlane, double viewPlaneDistance)
        {
            Position = position;
            Forward = forward;
            Up = up;
            ViewPlane = viewPlane;
            ViewPlaneDistance = viewPlaneDistance;
        }
    }
}
