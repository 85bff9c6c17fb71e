namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Where an asset comes from. The values are sent across processes as their numbers, so new
    /// sources go at the end.
    /// </summary>
    public enum AssetSourceType
    {
        /// <summary>
        /// The remote asset library of the online account.
        /// </summary>
        Remote,

        /// <summary>
        /// A configured local directory of assets.
        /// </summary>
        Local,

        /// <summary>
        /// No source recorded (a Revit asset family written before the source was stored with it).
        /// </summary>
        Unspecified,
    }
}
