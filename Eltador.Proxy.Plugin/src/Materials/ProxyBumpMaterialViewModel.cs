/*
 * Edits the height map of a proxy material as a bump, normal or displacement texture, with an
 * amount or intensity. LoadMaterial resets the amount to 3, the intensity to 1 and clears the
 * texture. It then reads the material's height settings and maps each settings type to a
 * BumpMapKind. For unspecified settings, the kind is detected from the texture's content or file
 * path through the injected detector. UpdateMaterial writes back one settings object chosen by the
 * slot's active map kind, and only when the slot holds data. HasHeightSettings and
 * SetHeightSettings reach the Height property for six concrete material types.
 */
using System;
using Eltador.Cad.Materials;
using Eltador.Gui.Materials;
using Eltador.Localization;
using Eltador.Materials.Textures;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyBumpMaterialViewModel : BumpMaterialViewModel, IProxyMaterialViewModel
    {
        /// <summary>
        /// Used only for unspecified height settings, to guess the map kind from the image.
        /// </summary>
        private readonly IBumpMapTypeDetector _bumpMapTypeDetector;
        private readonly ProxyTextureSlotLoader _textureSlotLoader;

        public ProxyBumpMaterialViewModel( BumpTextureSlot textureSlot, ProxyTextureSlotLoader textureSlotLoader, IBumpMapTypeDetector bumpMapTypeDetector )
            : base( textureSlot )
        {
            _textureSlotLoader = textureSlotLoader;
            _bumpMapTypeDetector = bumpMapTypeDetector;
            // Binding happens here so the loader is tied to this slot before any load or update
            // uses it.
            textureSlotLoader.BindTo( textureSlot );
        }

        public void LoadMaterial( Material material )
        {
            // Defaults are written before the early return, so materials without height settings
            // still show them.
            BumpAmount.SerializedValue = 3;
            NormalMapIntensity.SerializedValue = 1;

            BumpTexture.RemoveTexture();

            // Unsupported material types end with an empty slot and default values; no loading
            // bracket is opened because nothing is loaded.
            if( !HasHeightSettings( material, out var heightSettings ) )
            {
                return;
            }

            // EndLoading in the finally block runs even if detection or loading throws. A null or
            // unknown settings object matches no case and leaves the slot empty.
            BumpTexture.BeginLoading();
            try
            {
                switch( heightSettings )
                {
                    case BumpHeightSettings bumpHeightSettings:
                        BumpTexture.BumpMapType.SerializedValue = RendererApi.BumpMapKind.BUMP;
                        BumpAmount.SerializedValue = bumpHeightSettings.Amount;
                        _textureSlotLoader.LoadIntoSlot( bumpHeightSettings.BumpTexture, BumpTexture );
                        break;

                    case DisplacementHeightSettings displacementHeightSettings:
                        BumpTexture.BumpMapType.SerializedValue = RendererApi.BumpMapKind.DISPLACEMENT;
                        BumpAmount.SerializedValue = displacementHeightSettings.Amount;
                        _textureSlotLoader.LoadIntoSlot( displacementHeightSettings.DisplacementTexture, BumpTexture );
                        break;

                    case NormalHeightSettings normalHeightSettings:
                        BumpTexture.BumpMapType.SerializedValue = RendererApi.BumpMapKind.NORMAL;
                        // Normal maps use the intensity only; BumpAmount stays at its default of
                        // 3.
                        NormalMapIntensity.SerializedValue = normalHeightSettings.Intensity;
                        _textureSlotLoader.LoadIntoSlot( normalHeightSettings.NormalTexture, BumpTexture );
                        break;

                    case UnspecifiedHeightSettings unspecifiedHeightSettings:
                        if( TryDetectBumpMapKind( unspecifiedHeightSettings, out var bumpMapKind ) )
                        {
                            // Example: detected BUMP, UpgradedBumpToDisplacementHeight 0.2 and
                            // Height 5 give a DISPLACEMENT map with amount 0.2, not 5.
                            if( bumpMapKind == RendererApi.BumpMapKind.BUMP && unspecifiedHeightSettings.UpgradedBumpToDisplacementHeight.HasValue )
                            {
                                BumpTexture.BumpMapType.SerializedValue = RendererApi.BumpMapKind.DISPLACEMENT;
                                BumpAmount.SerializedValue = unspecifiedHeightSettings.UpgradedBumpToDisplacementHeight.Value;
                            }
                            else
                            {
                                // An UNDEFINED detection falls back to BUMP. A detected NORMAL or
                                // DISPLACEMENT kind is kept, and Height is used as the amount in
                                // every case.
                                BumpTexture.BumpMapType.SerializedValue = bumpMapKind == RendererApi.BumpMapKind.UNDEFINED ? RendererApi.BumpMapKind.BUMP : bumpMapKind;
                                BumpAmount.SerializedValue = unspecifiedHeightSettings.Height;
                            }
                        }
                        else
                        {
                            // A texture source that is neither file content nor a file path cannot
                            // be inspected, so a plain bump with Height is assumed.
                            BumpTexture.BumpMapType.SerializedValue = RendererApi.BumpMapKind.BUMP;
                            BumpAmount.SerializedValue = unspecifiedHeightSettings.Height;
                        }

                        // The texture is loaded after the kind and amount are set, whichever
                        // branch chose them.
                        _textureSlotLoader.LoadIntoSlot( unspecifiedHeightSettings.Texture, BumpTexture );
                        break;
                }
            }
            finally
            {
                BumpTexture.EndLoading();
            }
        }

        /// <summary>
        /// Returns true for file-content and file-path sources even when the detector answers
        /// UNDEFINED; the caller handles that case. Any other source returns false with UNDEFINED.
        /// </summary>
        private bool TryDetectBumpMapKind( UnspecifiedHeightSettings unspecifiedHeightSettings, out RendererApi.BumpMapKind bumpMapKind )
        {
            bumpMapKind = RendererApi.BumpMapKind.UNDEFINED;
            switch( unspecifiedHeightSettings.Texture.ImageSource )
            {
                case FileContentTextureSource fileContentTextureSource:
                    // In-memory content needs a MIME type, which is derived from the stored image
                    // type; a path source is passed on its own.
                    bumpMapKind = _bumpMapTypeDetector.DetectBumpMapType( fileContentTextureSource.Content, fileContentTextureSource.ImageType.ToMimeType() );
                    return true;

                case FilepathTextureSource filepathTextureSource:
                    bumpMapKind = _bumpMapTypeDetector.DetectBumpMapType( filepathTextureSource.Filepath );
                    return true;
            }

            return false;
        }

        public void UpdateMaterial( Material material )
        {
            // With an empty slot the material's existing height settings are left as they are, not
            // cleared.
            if( !BumpTexture.HasData )
            {
                return;
            }

            HeightSettings heightSettings;

            var bumpMapTypeActiveValue = BumpTexture.BumpMapType.ActiveValue;
            // The cast throws InvalidCastException if the loader returns anything other than an
            // ImageTexture.
            var imageTexture = ( ImageTexture )_textureSlotLoader.ExtractTextureFrom( BumpTexture );

            // Only BUMP, NORMAL and DISPLACEMENT can be written back; any other active kind,
            // including UNDEFINED, throws.
            switch( bumpMapTypeActiveValue )
            {
                case RendererApi.BumpMapKind.BUMP:
                    heightSettings = new BumpHeightSettings { Amount = BumpAmount.ActiveValue, BumpTexture = imageTexture };
                    break;

                case RendererApi.BumpMapKind.NORMAL:
                    heightSettings = new NormalHeightSettings { Intensity = NormalMapIntensity.ActiveValue, NormalTexture = imageTexture };
                    break;

                case RendererApi.BumpMapKind.DISPLACEMENT:
                    heightSettings = new DisplacementHeightSettings { Amount = BumpAmount.ActiveValue, DisplacementTexture = imageTexture };
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            SetHeightSettings( material, heightSettings );
        }

        /// <summary>
        /// Returns true for the six supported types even when Height is null; LoadMaterial then
        /// matches no case.
        /// </summary>
        private static bool HasHeightSettings( Material material, out HeightSettings heightSettings )
        {
            switch( material )
            {
                case CarpetMaterial carpetMaterial:
                    heightSettings = carpetMaterial.Height;
                    return true;

                case ClearcoatMaterial clearcoatMaterial:
                    heightSettings = clearcoatMaterial.Height;
                    return true;

                case DefaultMaterial defaultMaterial:
                    heightSettings = defaultMaterial.Height;
                    return true;

                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    heightSettings = selfIlluminatedMaterial.Height;
                    return true;

                case FoliageMaterial foliageMaterial:
                    heightSettings = foliageMaterial.Height;
                    return true;

                case GrassMaterial grassMaterial:
                    heightSettings = grassMaterial.Height;
                    return true;

                default:
                    heightSettings = null;
                    return false;
            }
        }

        /// <summary>
        /// Assigns Height through the concrete type for the same six material types; any other
        /// material is not touched.
        /// </summary>
        private static void SetHeightSettings( Material material, HeightSettings heightSettings )
        {
            switch( material )
            {
                case CarpetMaterial carpetMaterial:
                    carpetMaterial.Height = heightSettings;
                    break;

                case ClearcoatMaterial clearcoatMaterial:
                    clearcoatMaterial.Height = heightSettings;
                    break;

                case DefaultMaterial defaultMaterial:
                    defaultMaterial.Height = heightSettings;
                    break;

                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    selfIlluminatedMaterial.Height = heightSettings;
                    break;

                case FoliageMaterial foliageMaterial:
                    foliageMaterial.Height = heightSettings;
                    break;

                case GrassMaterial grassMaterial:
                    grassMaterial.Height = heightSettings;
                    break;
            }
        }
    }
}
