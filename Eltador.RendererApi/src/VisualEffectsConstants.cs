namespace Eltador.RendererApi
{
    /// <summary>
    /// Describes a contract governing constants relating to the enabled
    /// visual effects in the renderer.
    /// </summary>
    public static class VisualEffectsConstants
    {
        /// <summary>
        /// The pixel width in which the outline effect is expected to render
        /// if not explicitly configured otherwise.
        /// </summary>
        public static int DefaultOutlineWidth { get; } = 2;
    }
}
