/*
 * Six interaction tools; Selection = 0 is the enum's default value.
 */
namespace Eltador.RendererAssetLibrary
{
    public enum AssetInteractionTool
    {
        Selection,

        SingleAssetPlacement,

        MultiAssetPlacement,

        Scale,

        Translation,

        Rotation
    }
}
