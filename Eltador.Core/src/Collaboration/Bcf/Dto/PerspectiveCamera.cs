using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A perspective camera of viewpoint.bcfv; FieldOfView is in degrees.
    /// </summary>
    [Serializable]
    public class PerspectiveCamera
    {
        public Point CameraViewPoint { get; set; }

        public Direction CameraDirection { get; set; }

        public Direction CameraUpVector { get; set; }

        public double FieldOfView { get; set; }
    }
}
