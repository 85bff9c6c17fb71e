using System;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Describes the type of a landmark.
    /// </summary>
    [Serializable]
    public enum LandmarkType
    {
        /// <summary>
        /// An invalid landmark type, either a difference between OpenStreetMaps and
        /// the specification or there is an error in the processing pipeline.
        /// </summary>
        None,

        /// <summary>
        /// A statue.
        /// </summary>
        Statue,

        /// <summary>
        /// Viewpoint on a fountain.
        /// </summary>
        Fountain,

        /// <summary>
        /// A viewpoint on a monument that is not a war memorial.
        /// </summary>
        Monument,

        /// <summary>
        /// A viewpoint on a war memorial.
        /// </summary>
        Memorial
    }
}
