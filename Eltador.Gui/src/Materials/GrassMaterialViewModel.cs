using Eltador.EltadorSettings;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The straw panel of grass and carpet materials: blade height and its variation.
    /// </summary>
    public class GrassMaterialViewModel : MaterialViewModelBase
    {
        public GrassMaterialViewModel()
        {
            IsEnabled = CreateSetting(nameof(IsEnabled), false);
            Height = CreateSetting(nameof(Height), 0.0);
            HeightVariation = CreateSetting(nameof(HeightVariation), 0.0);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public ICurrentSingleSetting<double> Height { get; }

        public ICurrentSingleSetting<double> HeightVariation { get; }
    }
}
