// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Provides access to a decal registry.
    /// </summary>
    public interface IDecalSource : IDecalOwner
    {
        /// <summary>
        ///     The registry used for decals.
        /// </summary>
        DecalRegistry Decals { get; set; }
    }
}
