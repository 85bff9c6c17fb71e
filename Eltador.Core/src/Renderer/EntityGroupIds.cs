namespace Eltador.Renderer
{
    public enum EntityGroupIds
    {
        /// <summary>
        /// Ungrouped is -1, and no group uses 0.
        /// </summary>
        Ungrouped = -1,

        /// <summary> Group of asset store assets </summary>
        Assets = 1,

        /// <summary> Group of the site context entities </summary>
        SiteContext = 2,

        /// <summary> Group of all the site context PlaceholderModels </summary>
        SiteContextPlaceholder = 3,

        /// <summary> Group of exchangeable native massings </summary>
        NativeMassings = 4
    }
}
