/*
 * Holds a material's transparency settings for the editor: on/off flags, opacity, tint colour,
 * index of refraction and solid glass. All of them are made through the base class's
 * CreateSetting, and the mask texture slot comes from the caller.
 */
using System.Windows.Media;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The transparency panel: opacity and tint of transparent materials, refraction, solid glass
    /// and the mask texture.
    /// </summary>
    public class TransparencyMaterialViewModel : MaterialViewModelBase
    {
        public TransparencyMaterialViewModel(MaskTextureSlot maskTexture)
        {
            MaskTexture = maskTexture;
            // The mask slot goes to the base class's Track before any setting is created, the same
            // order as the reflection panel.
            Track(maskTexture);
            IsEnabled = CreateSetting(nameof(IsEnabled), true);
            // HasTransparency starts false even though the panel itself starts enabled.
            HasTransparency = CreateSetting(nameof(HasTransparency), false);
            // Cast to double so the setting is typed double.
            Opacity = CreateSetting(nameof(Opacity), (double)MaterialDefaults.Opacity);
            TintColor = CreateSetting(nameof(TintColor), MaterialDefaults.TintColor);
            // Index of refraction starts at the literal 1.5 rather than a MaterialDefaults value.
            IndexOfRefraction = CreateSetting(nameof(IndexOfRefraction), 1.5);
            IsSolidGlass = CreateSetting(nameof(IsSolidGlass), false);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public MaskTextureSlot MaskTexture { get; }

        public ICurrentSingleSetting<bool> HasTransparency { get; }

        public ICurrentSingleSetting<double> Opacity { get; }

        public ICurrentSingleSetting<Color> TintColor { get; }

        public ICurrentSingleSetting<double> IndexOfRefraction { get; }

        public ICurrentSingleSetting<bool> IsSolidGlass { get; }
    }
}
