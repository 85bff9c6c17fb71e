using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents one predefined value of an issue's custom attribute
    /// </summary>
    [Serializable]
    public class IssueAttributeValue
    {
        /// <summary>
        /// Gets or sets the unique identifier of the value
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the value.
        /// </summary>
        public string Name { get; set; }
    }
}
