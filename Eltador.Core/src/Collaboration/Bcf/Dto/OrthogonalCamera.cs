using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// An orthogonal camera of viewpoint.bcfv.
    /// </summary>
    [Serializable]
    public class OrthogonalCamera
    {
        public Point CameraViewPoint { get; set; }

        public Direction CameraDirection { get; set; }

        public Direction CameraUpVector { get; set; }
    }
}
