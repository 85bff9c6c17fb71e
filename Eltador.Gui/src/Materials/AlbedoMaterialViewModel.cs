using System.Windows.Media;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The albedo panel: base colour, diffuse texture, the tint laid over the texture and how far
    /// the texture fades into the base colour.
    /// </summary>
    public class AlbedoMaterialViewModel : MaterialViewModelBase
    {
        public AlbedoMaterialViewModel(AlbedoTextureSlot diffuseTexture)
        {
            DiffuseTexture = diffuseTexture;
            Track(diffuseTexture);
            IsEnabled = CreateSetting(nameof(IsEnabled), true);
            DiffuseColor = CreateSetting(nameof(DiffuseColor), MaterialDefaults.DiffuseColor);
            TintColor = CreateSetting(nameof(TintColor), MaterialDefaults.TintColor);
            ImageFade = CreateSetting(nameof(ImageFade), 1.0);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public AlbedoTextureSlot DiffuseTexture { get; }

        public ICurrentSingleSetting<Color> DiffuseColor { get; }

        public ICurrentSingleSetting<Color> TintColor { get; }

        /// <summary>
        /// 1 shows the texture alone; lower values blend in the diffuse colour.
        /// </summary>
        public ICurrentSingleSetting<double> ImageFade { get; }
    }
}
