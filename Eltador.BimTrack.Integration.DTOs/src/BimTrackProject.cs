using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a Project of a hub
    /// </summary>
    [Serializable]
    public class BimTrackProject
    {
        /// <summary>
        /// Gets or sets the unique identifier of the Project.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the Project.
        /// </summary>
        public string Name { get; set; }
    }
}
