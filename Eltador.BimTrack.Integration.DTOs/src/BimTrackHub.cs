using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a Hub, which holds projects
    /// </summary>
    [Serializable]
    public class BimTrackHub
    {
        /// <summary>
        /// Gets or sets the unique identifier of the Hub.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the Hub.
        /// </summary>
        public string Name { get; set; }
    }
}
