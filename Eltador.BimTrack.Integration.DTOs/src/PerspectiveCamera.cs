using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents the perspective camera of a viewpoint
    /// </summary>
    [Serializable]
    public class PerspectiveCamera
    {
        /// <summary>
        /// Gets or sets the position of the camera.
        /// </summary>
        public Point3D CameraPosition { get; set; }

        /// <summary>
        /// Gets or sets the viewing direction of the camera.
        /// </summary>
        public Point3D CameraDirection { get; set; }

        /// <summary>
        /// Gets or sets the up vector of the camera.
        /// </summary>
        public Point3D CameraUpVector { get; set; }

        /// <summary>
        /// Gets or sets the field of view of the camera, in degrees.
        /// </summary>
        public double FieldOfView { get; set; }
    }
}
