namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Describes the role of an association in a relation.
    /// </summary>
    public enum RelationRole
    {
        /// <summary>
        /// An invalid relation role, either a difference between OpenStreetMaps and
        /// the specification or there is an error in the processing pipeline.
        /// </summary>
        None,

        /// <summary>
        /// The association defines a street.
        /// </summary>
        Street,

        /// <summary>
        /// The association defines a house.
        /// </summary>
        House,

        /// <summary>
        /// The association defines an inner outline.
        /// </summary>
        Inner,

        /// <summary>
        /// The association defines an outer outline.
        /// </summary>
        Outer,

        /// <summary>
        /// The association defines an outline.
        /// </summary>
        Outline,

        /// <summary>
        /// The association defines a part.
        /// </summary>
        Part
    }
}
