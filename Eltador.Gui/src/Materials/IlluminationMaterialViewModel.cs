/*
 * Holds a material's self-illumination settings for the editor. Each one is made through the base
 * class's CreateSetting under its property name with a starting value, and the panel starts
 * disabled.
 */
using System.Windows.Media;
using Eltador.EltadorSettings;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The self-illumination panel: emitted colour and strength.
    /// </summary>
    public class IlluminationMaterialViewModel : MaterialViewModelBase
    {
        public IlluminationMaterialViewModel()
        {
            IsEnabled = CreateSetting(nameof(IsEnabled), false);
            EmissiveColor = CreateSetting(nameof(EmissiveColor), MaterialDefaults.EmissiveColor);
            // Strength starts at 0.0, so enabling the panel by itself still leaves the strength at
            // zero.
            EmissiveStrength = CreateSetting(nameof(EmissiveStrength), 0.0);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public ICurrentSingleSetting<Color> EmissiveColor { get; }

        public ICurrentSingleSetting<double> EmissiveStrength { get; }
    }
}
