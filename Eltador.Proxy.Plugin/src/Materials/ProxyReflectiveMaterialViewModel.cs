/*
 * Connects a material's reflection settings to the reflective-material editor in both directions.
 * LoadMaterial resets specular, metallic, roughness and the roughness texture to defaults, then
 * copies values from the material's reflection block; UpdateMaterial builds a new reflection block
 * from the editor's active values and assigns it. Clearcoat and default materials carry full
 * settings that include metallic; carpet, foliage, grass and self-illuminated carry basic ones
 * without it. Roughness is either a plain value or a texture; texture loading and extraction go
 * through the injected ProxyTextureSlotLoader, which the constructor binds to the roughness slot
 * so that user changes to its image are tracked.
 */
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials;
using Eltador.Materials;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyReflectiveMaterialViewModel : ReflectiveMaterialViewModel, IProxyMaterialViewModel
    {
        private readonly ProxyTextureSlotLoader _textureSlotLoader;

        public ProxyReflectiveMaterialViewModel(Eltador.Gui.Materials.Textures.RoughnessTextureSlot textureSlot, ProxyTextureSlotLoader textureSlotLoader)
            : base(textureSlot)
        {
            _textureSlotLoader = textureSlotLoader;

            // Binding here makes the loader record new sources whenever the user replaces the
            // roughness image in this slot.
            textureSlotLoader.BindTo(textureSlot);
        }

        public void LoadMaterial(Material material)
        {
            // Resetting first means a material of an unlisted type, a null reflection block or a
            // basic block without metallic leaves defaults in place rather than values from the
            // previously loaded material.
            RoughnessTexture.RemoveTexture();
            Specular.SerializedValue = MaterialDefaults.Specular;
            Metallic.SerializedValue = MaterialDefaults.Metallic;
            Roughness.SerializedValue = MaterialDefaults.Roughness;

            // Which SetPropertiesFrom overload runs depends on the declared type of each
            // Reflection property; any other material type keeps the defaults set above.
            switch (material)
            {
                case CarpetMaterial carpet:
                    SetPropertiesFrom(carpet.Reflection);
                    break;
                case ClearcoatMaterial clearcoat:
                    SetPropertiesFrom(clearcoat.Reflection);
                    break;
                case DefaultMaterial defaultMaterial:
                    SetPropertiesFrom(defaultMaterial.Reflection);
                    break;
                case FoliageMaterial foliage:
                    SetPropertiesFrom(foliage.Reflection);
                    break;
                case GrassMaterial grass:
                    SetPropertiesFrom(grass.Reflection);
                    break;
                case SelfIlluminatedMaterial selfIlluminated:
                    SetPropertiesFrom(selfIlluminated.Reflection);
                    break;
            }
        }

        /// <summary>
        /// Basic settings have no metallic value, so Metallic stays at the default set in
        /// LoadMaterial.
        /// </summary>
        private void SetPropertiesFrom(BasicReflectionSettings reflection)
        {
            if (reflection is null) return;

            Specular.SerializedValue = reflection.Specular;
            SetRoughnessFrom(reflection.Roughness);
        }

        private void SetPropertiesFrom(FullReflectionSettings reflection)
        {
            if (reflection is null) return;

            Specular.SerializedValue = reflection.Specular;
            Metallic.SerializedValue = reflection.Metallic;
            SetRoughnessFrom(reflection.Roughness);
        }

        /// <summary>
        /// A roughness of any other type, or null, leaves both the slider and the texture slot at
        /// their reset defaults.
        /// </summary>
        private void SetRoughnessFrom(RoughnessSettings roughness)
        {
            switch (roughness)
            {
                case PlainRoughnessSettings plain:
                    Roughness.SerializedValue = plain.Roughness;
                    break;
                case TextureRoughnessSettings texture:
                    {
                        // The loader opens and closes loading on the same slot itself, so this
                        // outer pair nests around it; the finally block still closes it when the
                        // loader throws, for example on an unsupported image source.
                        try
                        {
                            RoughnessTexture.BeginLoading();
                            _textureSlotLoader.LoadIntoSlot(texture.RoughnessTexture, RoughnessTexture);
                        }
                        finally
                        {
                            RoughnessTexture.EndLoading();
                        }

                        break;
                    }
            }
        }

        public void UpdateMaterial(Material material)
        {
            // ExtractTextureFrom returns null when the slot is disabled or has no file path, and
            // casting null gives null.
            var exchangeableTexture = (ImageTexture)_textureSlotLoader.ExtractTextureFrom(RoughnessTexture);

            // A slot with data always wins over the slider: with a texture loaded, the texture is
            // written and Roughness.ActiveValue is not used.
            RoughnessSettings roughness = !RoughnessTexture.HasData
                ? new PlainRoughnessSettings { Roughness = Roughness.ActiveValue }
                : new TextureRoughnessSettings { RoughnessTexture = exchangeableTexture };

            // Materials of unlisted types are left unchanged, and basic blocks carry no metallic
            // value, so the editor's Metallic setting is not written for those four types.
            switch (material)
            {
                case CarpetMaterial carpet:
                    carpet.Reflection = new BasicReflectionSettings
                    {
                        Roughness = roughness,
                        Specular = Specular.ActiveValue
                    };

                    break;
                case ClearcoatMaterial clearcoat:
                    clearcoat.Reflection = new FullReflectionSettings
                    {
                        Roughness = roughness,
                        Metallic = Metallic.ActiveValue,
                        Specular = Specular.ActiveValue
                    };

                    break;
                case DefaultMaterial defaultMaterial:
                    defaultMaterial.Reflection = new FullReflectionSettings
                    {
                        Roughness = roughness,
                        Metallic = Metallic.ActiveValue,
                        Specular = Specular.ActiveValue
                    };

                    break;
                case SelfIlluminatedMaterial selfIlluminated:
                    selfIlluminated.Reflection = new BasicReflectionSettings
                    {
                        Roughness = roughness,
                        Specular = Specular.ActiveValue
                    };

                    break;
                case FoliageMaterial foliage:
                    foliage.Reflection = new BasicReflectionSettings
                    {
                        Roughness = roughness,
                        Specular = Specular.ActiveValue
                    };

                    break;
                case GrassMaterial grass:
                    grass.Reflection = new BasicReflectionSettings
                    {
                        Roughness = roughness,
                        Specular = Specular.ActiveValue
                    };

                    break;
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the inherited IsEnabled setting through
        /// IProxyMaterialViewModel.
        /// </summary>
        ICurrentSingleSetting<bool> IProxyMaterialViewModel.IsEnabled => IsEnabled;
    }
}
