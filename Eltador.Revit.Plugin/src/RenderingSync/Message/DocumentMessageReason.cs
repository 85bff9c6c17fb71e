namespace Eltador.Revit.Plugin.RenderingSync.Message
{
    /// <summary>
    /// Why the document observer sends the rendered document's information again.
    /// </summary>
    public enum DocumentMessageReason
    {
        /// <summary>
        /// The additional rendering asset paths (Revit.ini) changed, so textures may resolve to other files.
        /// </summary>
        AssetPathsChanged,
    }
}
