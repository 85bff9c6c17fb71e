namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// None is 0 and means no proxy data; SiteModel 1 and Billboard 2 select how the proxy pointer
    /// is read.
    /// </summary>
    public enum ObjectProxyDataType
    {
        /// <summary>
        /// Represents no proxy objects.
        /// </summary>
        None,

        /// <summary>
        /// Represents proxy data for real objects of type 'Site Model'.
        /// </summary>
        SiteModel,

        /// <summary>
        /// Represents proxy data for real objects of type 'Billboard'.
        /// </summary>
        Billboard
    }
}
