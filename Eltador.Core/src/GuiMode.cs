namespace Eltador
{
    /// <summary>
    /// The exclusive interface modes <see cref="ApplicationState"/> switches between.
    /// </summary>
    public enum GuiMode
    {
        Default,
        Restricted,
        Standalone,
        Bim,
        Collaboration,
        AssetLibrary,
        ViewManagement,
        SiteContext,
        VideoEditor
    }
}
