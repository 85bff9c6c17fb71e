/*
 * Edits the albedo of a proxy material through the inherited diffuse color, tint color, image fade
 * and diffuse texture properties. LoadMaterial resets those properties to defaults. It then finds
 * the material's albedo settings by testing the concrete material type, and fills the properties
 * from color, texture or colored-texture settings. UpdateMaterial works the other way: it picks a
 * settings type from whether the texture slot holds data and whether image fade is below 1.
 * OnTextureChanged swaps diffuse and tint colors when a texture is first added or removed,
 * comparing the slot's path with _oldFilepath. LoadMaterial detaches that handler while it loads
 * and attaches it again afterwards.
 */
using System;
using System.ComponentModel;
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.Localization;
using Eltador.Materials;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyAlbedoMaterialViewModel : AlbedoMaterialViewModel, IProxyMaterialViewModel
    {
        /// <summary>
        /// Bound to the slot in the constructor, then used to move textures between the material
        /// and the slot in both directions.
        /// </summary>
        private readonly ProxyTextureSlotLoader _textureSlotLoader;
        /// <summary>
        /// The diffuse texture path last seen by OnTextureChanged, or as recorded by LoadMaterial.
        /// It is null after a reset, and lets the handler tell a newly added texture from a removed
        /// one.
        /// </summary>
        private string _oldFilepath;

        public ProxyAlbedoMaterialViewModel( AlbedoTextureSlot textureSlot, ProxyTextureSlotLoader textureSlotLoader )
            : base( textureSlot )
        {
            _textureSlotLoader = textureSlotLoader;
            // Binding happens here so the loader is tied to this slot before any LoadMaterial or
            // UpdateMaterial call uses it.
            textureSlotLoader.BindTo( textureSlot );
        }

        public void LoadMaterial( Material material )
        {
            // Detaching first keeps RemoveTexture and the texture load below from running the
            // color swap in OnTextureChanged against values that are being set.
            PropertyChangedEventManager.RemoveHandler( source: DiffuseTexture, handler: OnTextureChanged, propertyName: nameof( TextureSlotBase.FilePath ) );

            DiffuseTexture.RemoveTexture();
            // Reset together with the texture, so the next user change is compared against an
            // empty path.
            _oldFilepath = null;

            // Defaults are applied before the settings are read, so any field the matched settings
            // do not cover keeps its default.
            TintColor.SerializedValue = MaterialDefaults.TintColor;
            ImageFade.SerializedValue = 1.0;

            DiffuseColor.SerializedValue = MaterialDefaults.AlbedoColor;

            // Material types outside the six known ones keep all defaults, and the handler is
            // still attached again before returning.
            if( !HasAlbedoSettings( material, out var albedoSettings ) )
            {
                PropertyChangedEventManager.AddHandler( source: DiffuseTexture, handler: OnTextureChanged, propertyName: nameof( TextureSlotBase.FilePath ) );
                return;
            }

            switch( albedoSettings )
            {
                case ColorAlbedoSettings colorAlbedoSettings:
                    // Color-only settings set just the diffuse color; the texture stays removed
                    // and tint and fade stay at their defaults.
                    DiffuseColor.SerializedValue = colorAlbedoSettings.Color.ToColor();
                    break;

                case TextureAlbedoSettings textureAlbedoSettings:
                    TintColor.SerializedValue = textureAlbedoSettings.TintColor.ToColor();

                    // The finally block makes sure EndLoading runs even when the loader throws or
                    // the texture type is not supported.
                    DiffuseTexture.BeginLoading();
                    try
                    {
                        switch( textureAlbedoSettings.Texture )
                        {
                            case ImageTexture imageTexture:
                                _textureSlotLoader.LoadIntoSlot( imageTexture, DiffuseTexture );
                                break;

                            case VideoTexture videoTexture:
                                _textureSlotLoader.LoadIntoSlot( videoTexture, DiffuseTexture );
                                break;

                            default:
                                // Only image and video textures can be loaded into the diffuse
                                // slot.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Records the loaded path because the handler is detached and does not see
                        // this change, so the first user edit is compared against the loaded
                        // texture.
                        _oldFilepath = DiffuseTexture.FilePath;
                    }
                    finally
                    {
                        DiffuseTexture.EndLoading();
                    }

                    // Colored-texture settings also carry a base color and an image fade, which
                    // are applied after the texture has loaded.
                    if( textureAlbedoSettings is ColoredTextureAlbedoSettings coloredTextureAlbedoSettings )
                    {
                        DiffuseColor.SerializedValue = coloredTextureAlbedoSettings.Color.ToColor();
                        ImageFade.SerializedValue = coloredTextureAlbedoSettings.ImageFade;
                    }

                    break;
            }

            PropertyChangedEventManager.AddHandler( source: DiffuseTexture, handler: OnTextureChanged, propertyName: nameof( TextureSlotBase.FilePath ) );
        }

        /// <summary>
        /// Example: a texture with ImageFade 0.5 gives ColoredTextureAlbedoSettings; with fade 1 it
        /// gives TextureAlbedoSettings, and the diffuse color is not written; with no texture it
        /// gives ColorAlbedoSettings, and tint and fade are dropped.
        /// </summary>
        public void UpdateMaterial( Material material )
        {
            AlbedoSettings albedoSettings;

            if( DiffuseTexture.HasData )
            {
                if( ImageFade.ActiveValue < 1 )
                {
                    albedoSettings = new ColoredTextureAlbedoSettings
                                     {
                                         Color = DiffuseColor.ActiveValue.ToColorSource(),
                                         Texture = _textureSlotLoader.ExtractTextureFrom( DiffuseTexture ),
                                         ImageFade = ImageFade.ActiveValue,
                                         TintColor = TintColor.ActiveValue.ToColorSource()
                                     };
                }
                else
                {
                    albedoSettings = new TextureAlbedoSettings
                                     {
                                         Texture = _textureSlotLoader.ExtractTextureFrom( DiffuseTexture ),
                                         TintColor = TintColor.ActiveValue.ToColorSource()
                                     };
                }
            }
            else
            {
                albedoSettings = new ColorAlbedoSettings { Color = DiffuseColor.ActiveValue.ToColorSource() };
            }

            // Materials of types that SetAlbedoSettings does not match are left unchanged.
            SetAlbedoSettings( material, albedoSettings );
        }

        /// <summary>
        /// Assigns Albedo through the concrete type for the six supported material types; any other
        /// material is not touched.
        /// </summary>
        private static void SetAlbedoSettings( Material material, AlbedoSettings albedoSettings )
        {
            switch( material )
            {
                case CarpetMaterial carpetMaterial:
                    carpetMaterial.Albedo = albedoSettings;
                    break;

                case ClearcoatMaterial clearcoatMaterial:
                    clearcoatMaterial.Albedo = albedoSettings;
                    break;

                case DefaultMaterial defaultMaterial:
                    defaultMaterial.Albedo = albedoSettings;
                    break;

                case FoliageMaterial foliageMaterial:
                    foliageMaterial.Albedo = albedoSettings;
                    break;

                case GrassMaterial grassMaterial:
                    grassMaterial.Albedo = albedoSettings;
                    break;

                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    selfIlluminatedMaterial.Albedo = albedoSettings;
                    break;
            }
        }

        /// <summary>
        /// Returns true for the six supported types even when their Albedo is null. In that case no
        /// case in LoadMaterial's switch matches, and the defaults remain.
        /// </summary>
        private static bool HasAlbedoSettings( Material material, out AlbedoSettings albedoSettings )
        {
            switch( material )
            {
                case CarpetMaterial carpetMaterial:
                    albedoSettings = carpetMaterial.Albedo;
                    return true;

                case ClearcoatMaterial clearcoatMaterial:
                    albedoSettings = clearcoatMaterial.Albedo;
                    return true;

                case DefaultMaterial defaultMaterial:
                    albedoSettings = defaultMaterial.Albedo;
                    return true;

                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    albedoSettings = selfIlluminatedMaterial.Albedo;
                    return true;

                case FoliageMaterial foliageMaterial:
                    albedoSettings = foliageMaterial.Albedo;
                    return true;

                case GrassMaterial grassMaterial:
                    albedoSettings = grassMaterial.Albedo;
                    return true;

                default:
                    albedoSettings = null;
                    return false;
            }
        }

        /// <summary>
        /// Runs only for FilePath changes on the diffuse texture, and only while attached by
        /// LoadMaterial.
        /// </summary>
        private void OnTextureChanged( object sender, PropertyChangedEventArgs e )
        {
            // A change from one non-empty path to another is neither new nor removed, so only
            // _oldFilepath is updated.
            var isNewTexture = string.IsNullOrEmpty( _oldFilepath ) && !string.IsNullOrEmpty( DiffuseTexture.FilePath );
            var isRemovedTexture = !string.IsNullOrEmpty( _oldFilepath ) && string.IsNullOrEmpty( DiffuseTexture.FilePath );

            if( isNewTexture )
            {
                // Example: a color material with a transparent diffuse color gets a texture;
                // diffuse becomes MaterialDefaults.DiffuseColor and tint becomes transparent. A
                // non-transparent diffuse color is left as the user set it.
                if( DiffuseColor.ActiveValue == System.Windows.Media.Colors.Transparent )
                {
                    DiffuseColor.ActiveValue = MaterialDefaults.DiffuseColor;
                    TintColor.ActiveValue = System.Windows.Media.Colors.Transparent;
                }
            }
            else if( isRemovedTexture )
            {
                // Reverses the swap above, but only when the tint is still transparent, and
                // restores the default tint.
                if( TintColor.ActiveValue == System.Windows.Media.Colors.Transparent )
                {
                    DiffuseColor.ActiveValue = System.Windows.Media.Colors.Transparent;
                    TintColor.ActiveValue = MaterialDefaults.TintColor;
                }
            }

            // Updated on every call, so the next change is compared against the current path.
            _oldFilepath = DiffuseTexture.FilePath;
        }
    }
}
