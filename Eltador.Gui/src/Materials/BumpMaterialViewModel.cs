using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The height panel: the bump, normal or displacement texture with its amount (bump and
    /// displacement) or intensity (normal maps).
    /// </summary>
    public class BumpMaterialViewModel : MaterialViewModelBase
    {
        public BumpMaterialViewModel(BumpTextureSlot bumpTexture)
        {
            BumpTexture = bumpTexture;
            Track(bumpTexture);
            IsEnabled = CreateSetting(nameof(IsEnabled), true);
            BumpAmount = CreateSetting(nameof(BumpAmount), 3.0);
            NormalMapIntensity = CreateSetting(nameof(NormalMapIntensity), 1.0);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public BumpTextureSlot BumpTexture { get; }

        public ICurrentSingleSetting<double> BumpAmount { get; }

        public ICurrentSingleSetting<double> NormalMapIntensity { get; }
    }
}
