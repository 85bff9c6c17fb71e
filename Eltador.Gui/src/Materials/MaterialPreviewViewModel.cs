/*
 * View model for the material preview. It exposes three named settings (albedo color, glossiness
 * and metallicness), an input albedo texture, and two output textures that MaterialPreview fills.
 * Every texture setter goes through SetProperty with the property's name, and MaterialPreview
 * filters its redraws on those names.
 */
using Eltador.EltadorSettings;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Gui.Materials
{
    public class MaterialPreviewViewModel : MaterialViewModelBase
    {
        private BitmapSource _albedoTexture;

        private BitmapSource _diffuseTexture;

        private BitmapSource _specularTexture;

        public ICurrentSingleSetting<Color> AlbedoColor
        {
            get;
        }

        public ICurrentSingleSetting<double> Glossyness
        {
            get;
        }

        public ICurrentSingleSetting<double> Metallicness
        {
            get;
        }

        /// <summary>
        /// Input only. While it is non-null, the preview shades with white instead of the albedo
        /// color.
        /// </summary>
        public BitmapSource AlbedoTexture
        {
            get
            {
                return _albedoTexture;
            }
            set
            {
                SetProperty(ref _albedoTexture, value, "AlbedoTexture");
            }
        }

        /// <summary>
        /// Output written by MaterialPreview after each regeneration, not by user input.
        /// </summary>
        public BitmapSource DiffuseTexture
        {
            get
            {
                return _diffuseTexture;
            }
            set
            {
                SetProperty(ref _diffuseTexture, value, "DiffuseTexture");
            }
        }

        public BitmapSource SpecularTexture
        {
            get
            {
                return _specularTexture;
            }
            set
            {
                SetProperty(ref _specularTexture, value, "SpecularTexture");
            }
        }

        public MaterialPreviewViewModel()
        {
            // Each setting is created by a string name passed to the base class helper.
            AlbedoColor = CreateSetting<Color>("AlbedoColor");
            Glossyness = CreateSetting<double>("Glossyness");
            Metallicness = CreateSetting<double>("Metallicness");
        }
    }
}
