namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Type of hierarchy of a render object.
    /// </summary>
    public enum HierarchyType
    {
        /// <summary>
        /// Object is a render object from a layer that is not part of a symbol or group etc.
        /// </summary>
        Layer,

        /// <summary>
        /// Object is a render object from a symbol.
        /// </summary>
        Symbol,

        /// <summary>
        /// Object is a render object from a group.
        /// </summary>
        Group,

        /// <summary>
        /// Object is a render object from an asset.
        /// </summary>
        Asset,

        /// <summary>
        /// Object is a render object from an External Document.
        /// </summary>
        ExternalDocument,

        /// <summary>
        /// Object is a render object from a parametric object.
        /// </summary>
        Parametric,

        /// <summary>
        /// The hierarchy is unknown.
        /// </summary>
        Other
    }
}
