using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a viewpoint of an issue
    /// </summary>
    [Serializable]
    public class Viewpoint
    {
        /// <summary>
        /// Gets or sets the unique identifier of the viewpoint.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the kind of view.
        /// </summary>
        public ViewType ViewType { get; set; }

        /// <summary>
        /// Gets or sets the perspective camera, if the view has one.
        /// </summary>
        public PerspectiveCamera PerspectiveCamera { get; set; }

        /// <summary>
        /// Gets or sets the pin of the viewpoint, if it has one.
        /// </summary>
        public Pinpoint Pinpoint { get; set; }

        /// <summary>
        /// Gets or sets the image of the viewpoint, if it has one.
        /// </summary>
        public BimTrackImage Image { get; set; }
    }
}
