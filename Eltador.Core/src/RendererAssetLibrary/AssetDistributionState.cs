/*
 * Four distribution states; Idle = 0 is the enum's default value.
 */
namespace Eltador.RendererAssetLibrary
{
    public enum AssetDistributionState
    {
        Idle,

        Generating,

        EmptyDistribution,

        PendingDistribution
    }
}
