using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a viewpoint sent to BIM Track with an issue
    /// </summary>
    [Serializable]
    public class ViewpointInput
    {
        /// <summary>
        /// Gets or sets the kind of view.
        /// </summary>
        public ViewType ViewType { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the perspective camera, if the view has one.
        /// </summary>
        public PerspectiveCamera PerspectiveCamera { get; set; }

        /// <summary>
        /// Gets or sets the location of the pin, if it has one.
        /// </summary>
        public Point3D ManualLocation { get; set; }
    }
}
