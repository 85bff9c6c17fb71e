/*
 * Concrete light customization records; each constructor stamps its own discriminator into Type.
 */
namespace Eltador.FileFormats.AssetFormat;

[Serializable]
public record FullAssetLightCustomization : AssetLightCustomization
{
    public FullAssetLightCustomization()
    {
        Type = AssetLightCustomizationType.Full;
    }
}

[Serializable]
public record ToggleAssetLightCustomization : AssetLightCustomization
{
    public ToggleAssetLightCustomization()
    {
        Type = AssetLightCustomizationType.Toggle;
    }

    /// <summary>
    /// Starting on/off state, false when left unset.
    /// </summary>
    public bool InitialValue { get; init; }
}
