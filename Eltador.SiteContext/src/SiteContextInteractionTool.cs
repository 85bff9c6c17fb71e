namespace Eltador.SiteContext
{
    /// <summary>
    /// None is the zero value, so an unset tool field means no interaction.
    /// </summary>
    public enum SiteContextInteractionTool
    {
        /// <summary>
        /// No interaction is currently being done. Usually this is because we are between rotations or translations.
        /// </summary>
        None,

        /// <summary>
        /// A translation is currently being made.
        /// </summary>
        Translation,

        /// <summary>
        /// A rotation is currently being made.
        /// </summary>
        Rotation,
    }
}
