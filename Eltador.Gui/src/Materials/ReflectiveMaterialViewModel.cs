/*
 * Holds a material's reflection settings for the editor. An on/off flag, roughness, metallic and
 * specular are made through the base class's CreateSetting, and the roughness texture slot comes
 * from the caller.
 */
using Eltador.EltadorSettings;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The reflection panel: roughness (plain or from a texture), metallic and specular.
    /// </summary>
    public class ReflectiveMaterialViewModel : MaterialViewModelBase
    {
        public ReflectiveMaterialViewModel(RoughnessTextureSlot roughnessTexture)
        {
            RoughnessTexture = roughnessTexture;
            // The injected slot goes to the base class's Track before any setting is created.
            Track(roughnessTexture);
            IsEnabled = CreateSetting(nameof(IsEnabled), true);
            // The defaults are cast to double, so each setting's type argument is double whatever
            // type MaterialDefaults declares.
            Roughness = CreateSetting(nameof(Roughness), (double)MaterialDefaults.Roughness);
            Metallic = CreateSetting(nameof(Metallic), (double)MaterialDefaults.Metallic);
            Specular = CreateSetting(nameof(Specular), (double)MaterialDefaults.Specular);
        }

        public ICurrentSingleSetting<bool> IsEnabled { get; }

        public RoughnessTextureSlot RoughnessTexture { get; }

        public ICurrentSingleSetting<double> Roughness { get; }

        public ICurrentSingleSetting<double> Metallic { get; }

        public ICurrentSingleSetting<double> Specular { get; }
    }
}
