/*
 * Extends the decal source contract with a settable registry of decals.
 */
namespace App
{
    public interface IDecalProvider : IDecalSource
    {
        DecalRegistry Decals { get; set; }
    }
}
