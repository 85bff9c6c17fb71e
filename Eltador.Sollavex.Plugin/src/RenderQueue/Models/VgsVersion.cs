namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Version of the VGS data transmitted.
    /// </summary>
    public enum VgsVersion
    {
        /// <summary>
        /// Initial version has shipped with first Sollavex 2023 release.
        /// </summary>
        InitialVersion = 1,

        /// <summary>
        /// Rewrite version with 2023 SP1, specifically related to object proxies.
        /// </summary>
        ProxyRewrite
    }
}
