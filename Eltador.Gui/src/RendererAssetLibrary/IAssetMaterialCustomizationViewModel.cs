using Eltador.Assets.Customization;

namespace Eltador.Gui.RendererAssetLibrary;

/// <summary>
/// The customization of one sub-mesh material of the selected assets, as listed by <see cref="AssetCustomizationsViewModel"/>.
/// </summary>
public interface IAssetMaterialCustomizationViewModel
{
    /// <summary>
    /// Raised when the user changed the customization.
    /// </summary>
    event System.EventHandler? StateChanged;

    (short submesh, short material) SubmeshKey { get; }

    int Index { get; }

    System.Windows.Media.Brush? PreviewBrush { get; }

    bool IsCustomized { get; }

    /// <summary>
    /// The selected assets hold different values.
    /// </summary>
    bool IsMultiValue { get; }

    ((short submesh, short material) key, IMaterialCustomizationData material)? GetData();

    void ResetData(bool quiet = false);
}
