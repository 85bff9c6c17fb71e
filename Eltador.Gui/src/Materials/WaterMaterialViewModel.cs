/*
 * Holds a material's water settings for the editor. Every one is created through the base class's
 * CreateSetting under its property name, and the panel starts disabled with the water colour from
 * MaterialDefaults.
 */
using System.Windows.Media;
using Eltador.EltadorSettings;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The water panel: colour, caustics, waves and an optional wind override given as intensity
    /// and direction angle.
    /// </summary>
    public class WaterMaterialViewModel : MaterialViewModelBase
    {
        public WaterMaterialViewModel()
        {
            IsEnabled = CreateSetting(nameof(IsEnabled), false);
            WaterColor = CreateSetting(nameof(WaterColor), MaterialDefaults.WaterColor);
            // The f suffix makes these float settings, unlike the double settings of the other
            // panels. Caustics intensity, wave height and wave scale all start at 1.
            CausticsIntensity = CreateSetting(nameof(CausticsIntensity), 1.0f);
            WaveHeight = CreateSetting(nameof(WaveHeight), 1.0f);
            WaveScale = CreateSetting(nameof(WaveScale), 1.0f);
            // The wind override starts off, with intensity and direction angle at zero. Those two
            // values are created whether or not the flag is on.
            OverrideWindSettings = CreateSetting(nameof(OverrideWindSettings), false);
            WindIntensity = CreateSetting(nameof(WindIntensity), 0.0f);
            WindDirectionAngle = CreateSetting(nameof(WindDirectionAngle), 0.0f);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public ICurrentSingleSetting<Color> WaterColor { get; }

        public ICurrentSingleSetting<float> CausticsIntensity { get; }

        public ICurrentSingleSetting<float> WaveHeight { get; }

        public ICurrentSingleSetting<float> WaveScale { get; }

        public ICurrentSingleSetting<bool> OverrideWindSettings { get; }

        public ICurrentSingleSetting<float> WindIntensity { get; }

        public ICurrentSingleSetting<float> WindDirectionAngle { get; }
    }
}
