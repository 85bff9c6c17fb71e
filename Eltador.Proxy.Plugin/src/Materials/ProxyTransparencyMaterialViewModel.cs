/*
 * Copies a material's transparency between the CAD material model and the transparency editor's
 * settings, in both directions. LoadMaterial resets every setting to its default and then lets
 * Apply fill opacity, tint, refraction, the solid-glass flag and the mask texture slot from
 * whichever settings subtype the material holds. UpdateMaterial works the other way: it pulls the
 * image out of the slot through the same ProxyTextureSlotLoader and builds a fresh settings object
 * from the active values. The loader is bound to the slot in the constructor, so loading and
 * extracting both go through it.
 */
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyTransparencyMaterialViewModel : TransparencyMaterialViewModel, IProxyMaterialViewModel
    {
        private readonly ProxyTextureSlotLoader _textureSlotLoader;

        public ProxyTransparencyMaterialViewModel(MaskTextureSlot textureSlot, ProxyTextureSlotLoader textureSlotLoader)
            : base(textureSlot)
        {
            _textureSlotLoader = textureSlotLoader;
            // The loader is bound to the same slot object handed to the base constructor.
            textureSlotLoader.BindTo(textureSlot);
        }

        /// <summary>
        /// Defaults come first, so material types not matched below, and a null Transparency (which
        /// matches no case in Apply), leave the editor in its reset state.
        /// </summary>
        public void LoadMaterial(Material material)
        {
            IsSolidGlass.SerializedValue = false;
            HasTransparency.SerializedValue = false;
            Opacity.SerializedValue = MaterialDefaults.Opacity;
            TintColor.SerializedValue = MaterialDefaults.TintColor;
            IndexOfRefraction.SerializedValue = 1.5;
            MaskTexture.RemoveTexture();

            switch (material)
            {
                case DefaultMaterial defaultMaterial:
                    Apply(defaultMaterial.Transparency);
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    Apply(selfIlluminatedMaterial.Transparency);
                    break;
                case FoliageMaterial foliageMaterial:
                    Apply(foliageMaterial.Transparency);
                    break;
            }

            // Transparency that stays off forces opacity to 0. For example, an
            // AlphaTransparencySettings with Opacity 1.0 leaves HasTransparency false, so Opacity
            // ends as 0 and not 1.
            if (!HasTransparency.SerializedValue)
                Opacity.SerializedValue = 0;
        }

        /// <summary>
        /// The frosted-glass and transparency-texture cases come before AlphaTransparencySettings
        /// because both are handled as alpha settings in ApplyAlpha; if the alpha case came first,
        /// it would catch them.
        /// </summary>
        private void Apply(TransparencySettings transparencySettings)
        {
            MaskTexture.BeginLoading();
            // The finally block means EndLoading still pairs with BeginLoading when a texture load
            // throws.
            try
            {
                switch (transparencySettings)
                {
                    case FrostedGlassTransparencySettings settings:
                        ApplyAlpha(settings);
                        // This is the only place the solid-glass flag is turned on, and it is set
                        // after ApplyAlpha has already filled the shared values.
                        IsSolidGlass.SerializedValue = true;
                        break;

                    case TransparencyTextureTransparencySettings settings:
                        ApplyAlpha(settings);
                        _textureSlotLoader.LoadIntoSlot(settings.TransparencyTexture, MaskTexture);
                        break;

                    case AlphaTransparencySettings settings:
                        ApplyAlpha(settings);
                        break;

                    case MaskTextureTransparencySettings settings:
                        // Mask-only settings never touch HasTransparency, so it stays false and
                        // LoadMaterial then sets opacity to 0.
                        _textureSlotLoader.LoadIntoSlot(settings.MaskTexture, MaskTexture);
                        break;
                }
            }
            finally
            {
                MaskTexture.EndLoading();
            }
        }

        private void ApplyAlpha(AlphaTransparencySettings alphaTransparencySettings)
        {
            // Plain alpha transparency counts as on only below full opacity; frosted glass and
            // transparency-texture settings always count as on.
            HasTransparency.SerializedValue = alphaTransparencySettings.Opacity < 1.0
                || alphaTransparencySettings is FrostedGlassTransparencySettings
                || alphaTransparencySettings is TransparencyTextureTransparencySettings;
            Opacity.SerializedValue = alphaTransparencySettings.Opacity;
            TintColor.SerializedValue = alphaTransparencySettings.TintColor.ToColor();
            IndexOfRefraction.SerializedValue = alphaTransparencySettings.RefractiveIndex;
        }

        public void UpdateMaterial(Material material)
        {
            // A null result from the slot, meaning no texture, flows through the cast and decides
            // below between mask settings and null.
            var foreigner = (ImageTexture)_textureSlotLoader.ExtractTextureFrom(MaskTexture);

            switch (material)
            {
                case DefaultMaterial defaultMaterial:
                    // Only DefaultMaterial gets the full alpha or glass settings. The other two
                    // material types only ever receive mask settings, or null when there is no
                    // texture.
                    defaultMaterial.Transparency = ExtractTransparencySettings(foreigner);
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    selfIlluminatedMaterial.Transparency = ExtractMaskTextureTransparencySettings(foreigner);
                    break;
                case FoliageMaterial foliageMaterial:
                    foliageMaterial.Transparency = ExtractMaskTextureTransparencySettings(foreigner);
                    break;
            }
        }

        private static MaskTextureTransparencySettings ExtractMaskTextureTransparencySettings(ImageTexture imageTexture)
        {
            return imageTexture == null
                ? null
                : new MaskTextureTransparencySettings { MaskTexture = imageTexture };
        }

        /// <summary>
        /// Reads ActiveValue, not SerializedValue. With transparency off, the result is mask
        /// settings or null. Solid glass wins over a texture and drops it. A texture gives
        /// transparency-texture settings, and anything else gives plain alpha settings.
        /// </summary>
        private TransparencySettings ExtractTransparencySettings(ImageTexture imageTexture)
        {
            if (!HasTransparency.ActiveValue)
                return ExtractMaskTextureTransparencySettings(imageTexture);

            AlphaTransparencySettings transparencySettings;

            if (IsSolidGlass.ActiveValue)
            {
                transparencySettings = new FrostedGlassTransparencySettings();
            }

            else if (imageTexture != null)
            {
                transparencySettings = new TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = imageTexture
                };
            }
            else
            {
                transparencySettings = new AlphaTransparencySettings();
            }

            transparencySettings.TintColor = TintColor.ActiveValue.ToColorSource();
            transparencySettings.Opacity = Opacity.ActiveValue;
            transparencySettings.RefractiveIndex = IndexOfRefraction.ActiveValue;
            return transparencySettings;
        }

        /// <summary>
        /// The explicit interface member exposes the base view model's IsEnabled setting.
        /// </summary>
        ICurrentSingleSetting<bool> IProxyMaterialViewModel.IsEnabled => IsEnabled;
    }
}
