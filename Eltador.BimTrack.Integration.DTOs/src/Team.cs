using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a Team
    /// </summary>
    [Serializable]
    public class Team
    {
        /// <summary>
        /// Gets or sets the unique identifier of the Team
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the Team.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Marked [Serializable] so BinaryFormatter-style serialization can copy instances; every field
    /// type, including IssueAttributeValue, must also be serializable.
    /// </summary>
    [Serializable]
    public class CustomAttribute
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsMandatory { get; set; }
        /// <summary>
        /// May be null or empty.
        /// </summary>
        public IssueAttributeValue[] PredefinedValues { get; set; }

        public string TextValue { get; set; }
    }
}
