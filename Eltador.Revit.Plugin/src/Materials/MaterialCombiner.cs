/*
 * Merges the settings of a material converted from Revit (the source) into an existing Eltador
 * material (the target), mostly by mutating the target in place. CombineMaterials dispatches on
 * the target's concrete kind, and may replace the whole target through its ref parameter when a
 * default and a self-illuminated material meet. It then runs per-channel helpers, albedo first and
 * then height, reflection and transparency, with illumination last for self-illuminated pairs.
 * Per-kind Get/Set helpers hide which concrete class holds each property. Before a texture is
 * replaced, UpdateTextureTransformation may pass the target albedo texture's explicit
 * transformation on to the incoming texture.
 */
using System;

namespace Eltador.Revit.Plugin.Materials
{
    /// <summary>
    /// Holds no fields, and every helper is static, so an instance carries no state between calls
    /// and can be reused.
    /// </summary>
    public class MaterialCombiner : IMaterialCombiner
    {
        /// <summary>
        /// The target is passed by ref because the default/self-illuminated switch below builds a
        /// new object and assigns it back to the caller's variable. Kinds are tested in order and
        /// the first match wins. A null target matches none of them and reaches the
        /// ArgumentOutOfRangeException at the end.
        /// </summary>
        public void CombineMaterials( ref Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            // Keeps the original reference for the type tests, because eltadorMaterial itself may
            // be reassigned further down.
            Eltador.Cad.Materials.Material material = eltadorMaterial;
            Eltador.Cad.Materials.DefaultMaterial defaultMaterial = material as Eltador.Cad.Materials.DefaultMaterial;
            if( defaultMaterial != null )
            {
                // A self-illuminated source turns a default target into a self-illuminated one.
                // Name, albedo and height are carried over as they are. Reflection is narrowed to
                // the basic form, so Metallic is lost. Transparency is kept only if it is a mask
                // texture, since the `as` cast yields null for any other kind. Illumination starts
                // as null, so CombineIllumination later takes the source's settings whole.
                if( revitMaterial is Eltador.Cad.Materials.SelfIlluminatedMaterial )
                {
                    eltadorMaterial = new Eltador.Cad.Materials.SelfIlluminatedMaterial
                    {
                        Albedo = defaultMaterial.Albedo,
                        Height = defaultMaterial.Height,
                        Name = defaultMaterial.Name,
                        Reflection = MaterialCombiner.ToBasicReflection( defaultMaterial.Reflection ),
                        Transparency = (defaultMaterial.Transparency as Eltador.Cad.Materials.MaskTextureTransparencySettings),
                        Illumination = null
                    };
                    // The recursion re-enters with a self-illuminated target and a
                    // self-illuminated source, so it takes the self-illuminated branch below and
                    // runs the full channel merge there.
                    CombineMaterials( ref eltadorMaterial, revitMaterial );
                    return;
                }
                // Albedo is merged first because the later helpers read the target's albedo
                // texture transformation through UpdateTextureTransformation.
                MaterialCombiner.CombineAlbedo( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineHeight( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineReflection( eltadorMaterial, revitMaterial );
                // Passes the DefaultMaterial-typed local so that overload resolution picks the
                // DefaultMaterial transparency overload at compile time.
                MaterialCombiner.CombineTransparency( defaultMaterial, revitMaterial );
                return;
            }
            Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial = material as Eltador.Cad.Materials.SelfIlluminatedMaterial;
            if( selfIlluminatedMaterial != null )
            {
                // A default source turns a self-illuminated target back into a default one.
                // Reflection is widened with Metallic set to 0.0. Transparency and Illumination
                // are not copied over. The recursive call then runs the default branch above.
                if( revitMaterial is Eltador.Cad.Materials.DefaultMaterial )
                {
                    eltadorMaterial = new Eltador.Cad.Materials.DefaultMaterial
                    {
                        Name = selfIlluminatedMaterial.Name,
                        Albedo = selfIlluminatedMaterial.Albedo,
                        Height = selfIlluminatedMaterial.Height,
                        Reflection = MaterialCombiner.ToFullReflection( selfIlluminatedMaterial.Reflection )
                    };
                    CombineMaterials( ref eltadorMaterial, revitMaterial );
                    return;
                }
                Eltador.Cad.Materials.SelfIlluminatedMaterial revitSelfIlluminatedMaterial = revitMaterial as Eltador.Cad.Materials.SelfIlluminatedMaterial;
                // Any source other than default or self-illuminated leaves a self-illuminated
                // target untouched.
                if( revitSelfIlluminatedMaterial == null )
                    return;
                MaterialCombiner.CombineAlbedo( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineHeight( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineReflection( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineTransparency( selfIlluminatedMaterial, revitMaterial );
                // Illumination is handled only here, where both sides are self-illuminated, and it
                // runs after albedo has been replaced.
                MaterialCombiner.CombineIllumination( selfIlluminatedMaterial, revitSelfIlluminatedMaterial );
                return;
            }
            // Foliage targets keep their kind whatever the source is. Transparency changes only
            // when the source supplies a mask texture.
            Eltador.Cad.Materials.FoliageMaterial foliageMaterial = material as Eltador.Cad.Materials.FoliageMaterial;
            if( foliageMaterial != null )
            {
                MaterialCombiner.CombineAlbedo( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineHeight( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineReflection( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineTransparency( foliageMaterial, revitMaterial );
                return;
            }
            // These kinds have no transparency property, so only albedo, height and reflection are
            // merged.
            if( material is Eltador.Cad.Materials.GrassMaterial || material is Eltador.Cad.Materials.CarpetMaterial || material is Eltador.Cad.Materials.ClearcoatMaterial )
            {
                MaterialCombiner.CombineAlbedo( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineHeight( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineReflection( eltadorMaterial, revitMaterial );
                return;
            }
            // Water targets are returned unchanged; the per-kind helpers also skip water.
            if( material is Eltador.Cad.Materials.WaterMaterial )
                return;
            Eltador.Cad.Materials.GlassMaterial glassMaterial = material as Eltador.Cad.Materials.GlassMaterial;
            if( glassMaterial != null )
            {
                MaterialCombiner.CombineAlbedo( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineHeight( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineReflection( eltadorMaterial, revitMaterial );
                MaterialCombiner.CombineTransparency( glassMaterial, revitMaterial );
                return;
            }
            // Reached for a null target or any kind not listed above.
            throw new ArgumentOutOfRangeException( "eltadorMaterial" );
        }

        /// <summary>
        /// Null stays null. The basic form has no Metallic value, so the full form gets 0.0.
        /// </summary>
        private static Eltador.Cad.Materials.FullReflectionSettings ToFullReflection( Eltador.Cad.Materials.BasicReflectionSettings basicReflectionSettings )
        {
            if( basicReflectionSettings == null )
                return null;
            return new Eltador.Cad.Materials.FullReflectionSettings
            {
                Roughness = basicReflectionSettings.Roughness,
                Specular = basicReflectionSettings.Specular,
                Metallic = 0.0
            };
        }

        /// <summary>
        /// Null stays null. Only roughness and specular are copied, so Metallic is dropped.
        /// </summary>
        private static Eltador.Cad.Materials.BasicReflectionSettings ToBasicReflection( Eltador.Cad.Materials.FullReflectionSettings fullReflectionSettings )
        {
            if( fullReflectionSettings == null )
                return null;
            return new Eltador.Cad.Materials.BasicReflectionSettings
            {
                Roughness = fullReflectionSettings.Roughness,
                Specular = fullReflectionSettings.Specular
            };
        }

        /// <summary>
        /// When the target's albedo is a texture whose Texture is a VideoTexture, the video is kept
        /// and only its thumbnail source and transformation come from the source's texture albedo.
        /// Otherwise the source albedo generally replaces the target's. The one exception is a
        /// colored-texture source meeting a colored-texture target, where the target's base Color
        /// survives.
        /// </summary>
        private static void CombineAlbedo( Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            // Null unless the target albedo is texture-based and its texture is a VideoTexture;
            // the null-conditional covers non-texture albedo.
            Eltador.Cad.Materials.VideoTexture videoTexture = (MaterialCombiner.GetAlbedo( eltadorMaterial ) as Eltador.Cad.Materials.TextureAlbedoSettings)?.Texture as Eltador.Cad.Materials.VideoTexture;
            // May be null for a water source; a null albedo falls through to the plain replacement
            // below.
            Eltador.Cad.Materials.AlbedoSettings albedo = MaterialCombiner.GetAlbedo( revitMaterial );
            if( videoTexture == null )
            {
                // A plain color albedo from the source replaces the target's outright.
                if( albedo is Eltador.Cad.Materials.ColorAlbedoSettings )
                {
                    MaterialCombiner.SetAlbedo( eltadorMaterial, albedo );
                    return;
                }
                Eltador.Cad.Materials.ColoredTextureAlbedoSettings coloredTextureAlbedoSettings = albedo as Eltador.Cad.Materials.ColoredTextureAlbedoSettings;
                if( coloredTextureAlbedoSettings != null )
                {
                    Eltador.Cad.Materials.ColoredTextureAlbedoSettings currentColoredTextureAlbedoSettings = MaterialCombiner.GetAlbedo( eltadorMaterial ) as Eltador.Cad.Materials.ColoredTextureAlbedoSettings;
                    // Example: target colored texture with Color c1, source colored texture with
                    // Color c2, ImageFade f, Texture t and TintColor k. The result is a new object
                    // holding c1, f, t and k.
                    if( currentColoredTextureAlbedoSettings != null )
                    {
                        MaterialCombiner.SetAlbedo( eltadorMaterial, new Eltador.Cad.Materials.ColoredTextureAlbedoSettings
                        {
                            Color = currentColoredTextureAlbedoSettings.Color,
                            ImageFade = coloredTextureAlbedoSettings.ImageFade,
                            Texture = coloredTextureAlbedoSettings.Texture,
                            TintColor = coloredTextureAlbedoSettings.TintColor
                        } );
                        return;
                    }
                }
                // Covers every remaining case: a colored-texture source over a target that is not
                // colored-texture, other texture kinds, and null.
                MaterialCombiner.SetAlbedo( eltadorMaterial, albedo );
                return;
            }
            // For a video target, only a texture-based source albedo contributes. Any other source
            // albedo leaves the video settings unchanged.
            Eltador.Cad.Materials.TextureAlbedoSettings textureAlbedoSettings = albedo as Eltador.Cad.Materials.TextureAlbedoSettings;
            if( textureAlbedoSettings != null )
            {
                // The source texture is cast explicitly to ImageTexture, so a texture of another
                // class makes this throw InvalidCastException.
                videoTexture.ThumbnailSource = ((Eltador.Cad.Materials.ImageTexture)textureAlbedoSettings.Texture).ImageSource;
                videoTexture.Transformation = textureAlbedoSettings.Texture.Transformation;
            }
        }

        /// <summary>
        /// Each kind is tested in turn to reach its Albedo property. Water silently ignores the
        /// value, and a null or unlisted material throws.
        /// </summary>
        private static void SetAlbedo( Eltador.Cad.Materials.Material material, Eltador.Cad.Materials.AlbedoSettings albedo )
        {
            if( material is Eltador.Cad.Materials.CarpetMaterial carpetMaterial )
                carpetMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.ClearcoatMaterial clearcoatMaterial )
                clearcoatMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                defaultMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                foliageMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.GrassMaterial grassMaterial )
                grassMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                selfIlluminatedMaterial.Albedo = albedo;
            else if( material is Eltador.Cad.Materials.WaterMaterial )
                return;
            else if( material is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                glassMaterial.Albedo = albedo;
            else
                throw new ArgumentOutOfRangeException( "material" );
        }

        /// <summary>
        /// Mirrors SetAlbedo's kind order. Water has no albedo and yields null, while a null or
        /// unlisted material throws.
        /// </summary>
        private static Eltador.Cad.Materials.AlbedoSettings GetAlbedo( Eltador.Cad.Materials.Material material )
        {
            if( material is Eltador.Cad.Materials.CarpetMaterial carpetMaterial )
                return carpetMaterial.Albedo;
            if( material is Eltador.Cad.Materials.ClearcoatMaterial clearcoatMaterial )
                return clearcoatMaterial.Albedo;
            if( material is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                return defaultMaterial.Albedo;
            if( material is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                return foliageMaterial.Albedo;
            if( material is Eltador.Cad.Materials.GrassMaterial grassMaterial )
                return grassMaterial.Albedo;
            if( material is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                return selfIlluminatedMaterial.Albedo;
            if( material is Eltador.Cad.Materials.WaterMaterial )
                return null;
            if( material is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                return glassMaterial.Albedo;
            throw new ArgumentOutOfRangeException( "material" );
        }

        /// <summary>
        /// A normal-map height on the target is never changed. Otherwise the source height is
        /// expected to be null or an UnspecifiedHeightSettings. A null source clears the target's
        /// height. A bump or displacement target keeps its object, taking amount and texture from
        /// the source. A target with no height takes the source's settings object itself.
        /// </summary>
        private static void CombineHeight( Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            // An explicit cast, so a source height of any other class throws InvalidCastException.
            // A null height casts to null.
            Eltador.Cad.Materials.UnspecifiedHeightSettings unspecifiedHeightSettings = (Eltador.Cad.Materials.UnspecifiedHeightSettings)MaterialCombiner.GetHeight( revitMaterial );
            Eltador.Cad.Materials.HeightSettings height = MaterialCombiner.GetHeight( eltadorMaterial );
            // Tested before the source null check, so a normal-map target keeps its height even
            // when the source has none.
            if( height is Eltador.Cad.Materials.NormalHeightSettings )
                return;
            if( unspecifiedHeightSettings == null )
            {
                MaterialCombiner.SetHeight( eltadorMaterial, null );
                return;
            }
            Eltador.Cad.Materials.BumpHeightSettings bumpHeightSettings = height as Eltador.Cad.Materials.BumpHeightSettings;
            if( bumpHeightSettings != null )
            {
                // The same BumpHeightSettings instance is mutated, so anything else holding it
                // sees the new amount and texture.
                bumpHeightSettings.Amount = unspecifiedHeightSettings.Height;
                // Must run before BumpTexture is overwritten, because it decides using the
                // target's old texture and its transformation.
                MaterialCombiner.UpdateTextureTransformation( unspecifiedHeightSettings.Texture, bumpHeightSettings.BumpTexture, eltadorMaterial );
                bumpHeightSettings.BumpTexture = unspecifiedHeightSettings.Texture;
                return;
            }
            Eltador.Cad.Materials.DisplacementHeightSettings displacementHeightSettings = height as Eltador.Cad.Materials.DisplacementHeightSettings;
            if( displacementHeightSettings != null )
            {
                displacementHeightSettings.Amount = unspecifiedHeightSettings.Height;
                // Same order as the bump case: the old displacement texture is inspected before it
                // is replaced.
                MaterialCombiner.UpdateTextureTransformation( unspecifiedHeightSettings.Texture, displacementHeightSettings.DisplacementTexture, eltadorMaterial );
                displacementHeightSettings.DisplacementTexture = unspecifiedHeightSettings.Texture;
                return;
            }
            if( height == null )
            {
                // With no existing target texture, the source texture takes the albedo's explicit
                // transformation if there is one. The source settings object is then shared, not
                // copied.
                MaterialCombiner.UpdateTextureTransformation( unspecifiedHeightSettings.Texture, null, eltadorMaterial );
                MaterialCombiner.SetHeight( eltadorMaterial, unspecifiedHeightSettings );
                return;
            }
            // Reached when the target's height is of a class other than normal, bump or
            // displacement.
            throw new ArgumentOutOfRangeException( "eltadorMaterial" );
        }

        /// <summary>
        /// Changes the incoming Revit texture, never the target's, and does so only when the target
        /// has no texture in that slot or its texture uses an implicit transformation. The
        /// transformation applied is the explicit one on the target's albedo texture, if any.
        /// Example: target bump texture with explicit transformation → nothing happens; target slot
        /// empty and albedo texture explicit → incoming texture updated.
        /// </summary>
        private static void UpdateTextureTransformation( Eltador.Cad.Materials.ImageTexture revitTexture, Eltador.Cad.Materials.ImageTexture eltadorTexture, Eltador.Cad.Materials.Material eltadorMaterial )
        {
            // Nothing to update when the source supplies no texture for this slot.
            if( revitTexture == null )
                return;
            if( eltadorTexture == null || eltadorTexture.Transformation is Eltador.Cad.Materials.ImplicitTransformation )
            {
                // Reads the target's albedo as it is now. Because CombineMaterials merges albedo
                // first, this is the albedo after combination.
                Eltador.Cad.Materials.ExplicitTransformation explicitTransformation = (MaterialCombiner.GetAlbedo( eltadorMaterial ) as Eltador.Cad.Materials.TextureAlbedoSettings)?.Texture.Transformation as Eltador.Cad.Materials.ExplicitTransformation;
                if( explicitTransformation != null )
                {
                    Eltador.Revit.Plugin.Materials.Textures.TextureTransformationPostProcessor.UpdateTextureTransformation( revitTexture, explicitTransformation );
                }
            }
        }

        /// <summary>
        /// Accepts null, which CombineHeight uses to clear the height. Water ignores the value, and
        /// a null or unlisted material throws.
        /// </summary>
        private static void SetHeight( Eltador.Cad.Materials.Material material, Eltador.Cad.Materials.UnspecifiedHeightSettings heightSettings )
        {
            if( material is Eltador.Cad.Materials.CarpetMaterial carpetMaterial )
                carpetMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.ClearcoatMaterial clearcoatMaterial )
                clearcoatMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                defaultMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                foliageMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.GrassMaterial grassMaterial )
                grassMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                selfIlluminatedMaterial.Height = heightSettings;
            else if( material is Eltador.Cad.Materials.WaterMaterial )
                return;
            else if( material is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                glassMaterial.Height = heightSettings;
            else
                throw new ArgumentOutOfRangeException( "material" );
        }

        /// <summary>
        /// Same kind order as SetHeight. Water reports no height, and a null or unlisted material
        /// throws.
        /// </summary>
        private static Eltador.Cad.Materials.HeightSettings GetHeight( Eltador.Cad.Materials.Material material )
        {
            if( material is Eltador.Cad.Materials.CarpetMaterial carpetMaterial )
                return carpetMaterial.Height;
            if( material is Eltador.Cad.Materials.ClearcoatMaterial clearcoatMaterial )
                return clearcoatMaterial.Height;
            if( material is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                return defaultMaterial.Height;
            if( material is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                return foliageMaterial.Height;
            if( material is Eltador.Cad.Materials.GrassMaterial grassMaterial )
                return grassMaterial.Height;
            if( material is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                return selfIlluminatedMaterial.Height;
            if( material is Eltador.Cad.Materials.WaterMaterial )
                return null;
            if( material is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                return glassMaterial.Height;
            throw new ArgumentOutOfRangeException( "material" );
        }

        /// <summary>
        /// Forwards each kind's Reflection property to one of the two overloads below. The
        /// property's static type picks the overload: default materials hold the full form and
        /// self-illuminated ones the basic form, as the kind switch in CombineMaterials shows.
        /// Water is skipped.
        /// </summary>
        private static void CombineReflection( Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            if( eltadorMaterial is Eltador.Cad.Materials.CarpetMaterial carpetMaterial )
                MaterialCombiner.CombineReflection( carpetMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.ClearcoatMaterial clearcoatMaterial )
                MaterialCombiner.CombineReflection( clearcoatMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                MaterialCombiner.CombineReflection( defaultMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                MaterialCombiner.CombineReflection( foliageMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.GrassMaterial grassMaterial )
                MaterialCombiner.CombineReflection( grassMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                MaterialCombiner.CombineReflection( selfIlluminatedMaterial.Reflection, eltadorMaterial, revitMaterial );
            else if( eltadorMaterial is Eltador.Cad.Materials.WaterMaterial )
                return;
            else if( eltadorMaterial is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                MaterialCombiner.CombineReflection( glassMaterial.Reflection, eltadorMaterial, revitMaterial );
            else
                throw new ArgumentOutOfRangeException( "eltadorMaterial" );
        }

        /// <summary>
        /// Only roughness is merged into the basic form. Sources other than default,
        /// self-illuminated or glass throw, so foliage, grass, carpet or clearcoat sources are not
        /// accepted here.
        /// </summary>
        private static void CombineReflection( Eltador.Cad.Materials.BasicReflectionSettings eltadorMaterialReflection, Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            // Same object as the parameter, so the assignment at the end mutates the target's
            // reflection settings in place.
            Eltador.Cad.Materials.BasicReflectionSettings basicReflectionSettings = eltadorMaterialReflection;
            Eltador.Cad.Materials.RoughnessSettings roughness;
            if( revitMaterial is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, defaultMaterial.Reflection.Roughness, eltadorMaterial );
            else if( revitMaterial is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, selfIlluminatedMaterial.Reflection.Roughness, eltadorMaterial );
            else if( revitMaterial is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, glassMaterial.Reflection.Roughness, eltadorMaterial );
            else
                throw new ArgumentOutOfRangeException( "revitMaterial" );
            // The target takes the source roughness object itself, which may be a texture variant,
            // not a copy.
            basicReflectionSettings.Roughness = roughness;
        }

        /// <summary>
        /// This overload is chosen when the target's Reflection is statically
        /// FullReflectionSettings. A self-illuminated or glass source contributes roughness only.
        /// </summary>
        private static void CombineReflection( Eltador.Cad.Materials.FullReflectionSettings eltadorMaterialReflection, Eltador.Cad.Materials.Material eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            // A default source is the only kind that also contributes Metallic to the full form.
            Eltador.Cad.Materials.DefaultMaterial defaultMaterial = revitMaterial as Eltador.Cad.Materials.DefaultMaterial;
            if( defaultMaterial != null )
            {
                eltadorMaterialReflection.Roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, defaultMaterial.Reflection.Roughness, eltadorMaterial );
                // Metallic is taken from the source only when either side is zero. Examples:
                // target 0.8, source 0.0 → 0.0; target 0.0, source 0.5 → 0.5; target 0.8, source
                // 0.5 → stays 0.8.
                if( defaultMaterial.Reflection.Metallic == 0.0 || eltadorMaterialReflection.Metallic == 0.0 )
                {
                    eltadorMaterialReflection.Metallic = defaultMaterial.Reflection.Metallic;
                }
                return;
            }
            if( revitMaterial is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
            {
                eltadorMaterialReflection.Roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, selfIlluminatedMaterial.Reflection.Roughness, eltadorMaterial );
                return;
            }
            if( revitMaterial is Eltador.Cad.Materials.GlassMaterial glassMaterial )
            {
                eltadorMaterialReflection.Roughness = MaterialCombiner.CombineRoughness( eltadorMaterialReflection.Roughness, glassMaterial.Reflection.Roughness, eltadorMaterial );
                return;
            }
            // Any source kind without a reflection handled here throws.
            throw new ArgumentOutOfRangeException( "revitMaterial" );
        }

        /// <summary>
        /// The result is always the source roughness, even when it is null, so the target's value
        /// is replaced. The only other effect is passing a transformation to the incoming roughness
        /// texture when both or either side is texture-based.
        /// </summary>
        private static Eltador.Cad.Materials.RoughnessSettings CombineRoughness( Eltador.Cad.Materials.RoughnessSettings eltadorRoughness, Eltador.Cad.Materials.RoughnessSettings revitRoughness, Eltador.Cad.Materials.Material eltadorMaterial )
        {
            MaterialCombiner.UpdateTextureTransformation( (revitRoughness as Eltador.Cad.Materials.TextureRoughnessSettings)?.RoughnessTexture, (eltadorRoughness as Eltador.Cad.Materials.TextureRoughnessSettings)?.RoughnessTexture, eltadorMaterial );
            return revitRoughness;
        }

        /// <summary>
        /// Only a mask-texture source transparency replaces the foliage target's. Any other kind,
        /// or none, leaves it unchanged.
        /// </summary>
        private static void CombineTransparency( Eltador.Cad.Materials.FoliageMaterial eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            if( MaterialCombiner.GetTransparency( revitMaterial ) is Eltador.Cad.Materials.MaskTextureTransparencySettings maskTextureTransparencySettings )
            {
                // Runs before the assignment so the decision uses the target's previous mask
                // texture.
                MaterialCombiner.UpdateTextureTransformation( maskTextureTransparencySettings.MaskTexture, eltadorMaterial.Transparency?.MaskTexture, eltadorMaterial );
                eltadorMaterial.Transparency = maskTextureTransparencySettings;
            }
        }

        /// <summary>
        /// Same rule as for foliage: only a source mask texture replaces the self-illuminated
        /// target's transparency.
        /// </summary>
        private static void CombineTransparency( Eltador.Cad.Materials.SelfIlluminatedMaterial eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            if( MaterialCombiner.GetTransparency( revitMaterial ) is Eltador.Cad.Materials.MaskTextureTransparencySettings maskTextureTransparencySettings )
            {
                MaterialCombiner.UpdateTextureTransformation( maskTextureTransparencySettings.MaskTexture, eltadorMaterial.Transparency?.MaskTexture, eltadorMaterial );
                eltadorMaterial.Transparency = maskTextureTransparencySettings;
            }
        }

        /// <summary>
        /// A plain alpha source over a frosted-glass target updates three values in place, keeping
        /// the frosted object and its remaining settings. Texture-based transparency is also an
        /// alpha kind, so it is excluded explicitly. Every other case replaces the target's
        /// transparency with the source's, including null.
        /// </summary>
        private static void CombineTransparency( Eltador.Cad.Materials.DefaultMaterial eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            Eltador.Cad.Materials.TransparencySettings transparency = MaterialCombiner.GetTransparency( revitMaterial );
            if( transparency is Eltador.Cad.Materials.AlphaTransparencySettings alphaTransparencySettings && !(transparency is Eltador.Cad.Materials.TransparencyTextureTransparencySettings) )
            {
                Eltador.Cad.Materials.FrostedGlassTransparencySettings frostedGlassTransparencySettings = eltadorMaterial.Transparency as Eltador.Cad.Materials.FrostedGlassTransparencySettings;
                if( frostedGlassTransparencySettings != null )
                {
                    frostedGlassTransparencySettings.TintColor = alphaTransparencySettings.TintColor;
                    frostedGlassTransparencySettings.Opacity = alphaTransparencySettings.Opacity;
                    frostedGlassTransparencySettings.RefractiveIndex = alphaTransparencySettings.RefractiveIndex;
                    return;
                }
            }
            // The target's current texture is taken from whichever texture slot its transparency
            // kind has, or null if it has none.
            Eltador.Cad.Materials.TransparencySettings currentTransparency = eltadorMaterial.Transparency;
            Eltador.Cad.Materials.ImageTexture eltadorTexture;
            if( currentTransparency is Eltador.Cad.Materials.TransparencyTextureTransparencySettings transparencyTextureTransparencySettings )
                eltadorTexture = transparencyTextureTransparencySettings.TransparencyTexture;
            else if( currentTransparency is Eltador.Cad.Materials.MaskTextureTransparencySettings maskTextureTransparencySettings )
                eltadorTexture = maskTextureTransparencySettings.MaskTexture;
            else
                eltadorTexture = null;
            // Each of these two calls does nothing unless the source transparency is of that
            // call's kind, since the cast then yields a null texture.
            MaterialCombiner.UpdateTextureTransformation( (transparency as Eltador.Cad.Materials.MaskTextureTransparencySettings)?.MaskTexture, eltadorTexture, eltadorMaterial );
            MaterialCombiner.UpdateTextureTransformation( (transparency as Eltador.Cad.Materials.TransparencyTextureTransparencySettings)?.TransparencyTexture, eltadorTexture, eltadorMaterial );
            // Shares the source's settings object; a null source clears the target's transparency.
            eltadorMaterial.Transparency = transparency;
        }

        /// <summary>
        /// A plain alpha source either becomes the target's transparency, when the target has none,
        /// or has its tint, opacity and refractive index copied into the existing object, which
        /// keeps its kind. Any other source is resolved in this order: a mask source becomes a
        /// transparency texture with fallback values; a transparency-texture source is used as is;
        /// otherwise the target's own settings, or a new fallback alpha, are kept.
        /// </summary>
        private static void CombineTransparency( Eltador.Cad.Materials.GlassMaterial eltadorMaterial, Eltador.Cad.Materials.Material revitMaterial )
        {
            Eltador.Cad.Materials.TransparencySettings transparency = MaterialCombiner.GetTransparency( revitMaterial );
            if( transparency is Eltador.Cad.Materials.AlphaTransparencySettings alpha && !(transparency is Eltador.Cad.Materials.TransparencyTextureTransparencySettings) )
            {
                if( eltadorMaterial.Transparency == null )
                {
                    eltadorMaterial.Transparency = alpha;
                    return;
                }
                eltadorMaterial.Transparency.TintColor = alpha.TintColor;
                eltadorMaterial.Transparency.Opacity = alpha.Opacity;
                eltadorMaterial.Transparency.RefractiveIndex = alpha.RefractiveIndex;
            }
            else
            {
                // Only a transparency-texture target contributes an existing texture for the
                // transformation check; other target kinds count as having none.
                Eltador.Cad.Materials.TransparencyTextureTransparencySettings transparencyTextureTransparencySettings = eltadorMaterial.Transparency as Eltador.Cad.Materials.TransparencyTextureTransparencySettings;
                Eltador.Cad.Materials.ImageTexture eltadorTexture;
                if( transparencyTextureTransparencySettings == null )
                {
                    eltadorTexture = null;
                }
                else
                {
                    Eltador.Cad.Materials.ImageTexture transparencyTexture = transparencyTextureTransparencySettings.TransparencyTexture;
                    eltadorTexture = transparencyTexture;
                }
                MaterialCombiner.UpdateTextureTransformation( (transparency as Eltador.Cad.Materials.MaskTextureTransparencySettings)?.MaskTexture, eltadorTexture, eltadorMaterial );
                MaterialCombiner.UpdateTextureTransformation( (transparency as Eltador.Cad.Materials.TransparencyTextureTransparencySettings)?.TransparencyTexture, eltadorTexture, eltadorMaterial );
                // Example: a source with no transparency and a target also with none gives a new
                // alpha object with the fallback opacity, tint and refractive index; the same
                // source with an existing target alpha leaves it in place.
                eltadorMaterial.Transparency = ((transparency is Eltador.Cad.Materials.MaskTextureTransparencySettings maskTextureTransparencySettings) ? new Eltador.Cad.Materials.TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = maskTextureTransparencySettings.MaskTexture,
                    Opacity = Eltador.Materials.MaterialConstants.OpacityFallback,
                    TintColor = Eltador.Materials.MaterialConstants.TintColorFallback,
                    RefractiveIndex = Eltador.Materials.MaterialConstants.IndexOfRefractionFallback
                } : ((Eltador.Cad.Materials.AlphaTransparencySettings)(transparency as Eltador.Cad.Materials.TransparencyTextureTransparencySettings)) ?? MaterialCombiner.GetFallbackGlassAlphaTransparencySettings( eltadorMaterial.Transparency ));
            }
        }

        /// <summary>
        /// Returns the given settings unchanged when present, so a fresh fallback is built only
        /// when the glass target has no transparency at all.
        /// </summary>
        private static Eltador.Cad.Materials.AlphaTransparencySettings GetFallbackGlassAlphaTransparencySettings( Eltador.Cad.Materials.AlphaTransparencySettings glassTransparencySettings )
        {
            if( glassTransparencySettings != null )
                return glassTransparencySettings;
            return new Eltador.Cad.Materials.AlphaTransparencySettings
            {
                Opacity = Eltador.Materials.MaterialConstants.OpacityFallback,
                TintColor = Eltador.Materials.MaterialConstants.TintColorFallback,
                RefractiveIndex = Eltador.Materials.MaterialConstants.IndexOfRefractionFallback
            };
        }

        /// <summary>
        /// Carpet, clearcoat, grass and water have no transparency and yield null, while a null or
        /// unlisted material throws.
        /// </summary>
        private static Eltador.Cad.Materials.TransparencySettings GetTransparency( Eltador.Cad.Materials.Material material )
        {
            if( material is Eltador.Cad.Materials.CarpetMaterial || material is Eltador.Cad.Materials.ClearcoatMaterial )
                return null;
            if( material is Eltador.Cad.Materials.DefaultMaterial defaultMaterial )
                return defaultMaterial.Transparency;
            if( material is Eltador.Cad.Materials.FoliageMaterial foliageMaterial )
                return foliageMaterial.Transparency;
            if( material is Eltador.Cad.Materials.GrassMaterial )
                return null;
            if( material is Eltador.Cad.Materials.SelfIlluminatedMaterial selfIlluminatedMaterial )
                return selfIlluminatedMaterial.Transparency;
            if( material is Eltador.Cad.Materials.WaterMaterial )
                return null;
            if( material is Eltador.Cad.Materials.GlassMaterial glassMaterial )
                return glassMaterial.Transparency;
            throw new ArgumentOutOfRangeException( "material" );
        }

        /// <summary>
        /// Outside the texture case described below, the target ends up referencing the source's
        /// IlluminationSettings object itself.
        /// </summary>
        private static void CombineIllumination( Eltador.Cad.Materials.SelfIlluminatedMaterial eltadorMaterial, Eltador.Cad.Materials.SelfIlluminatedMaterial revitMaterial )
        {
            // When the source color comes from a texture and its emission color is exactly all
            // ones, only the strength is taken and the existing emission color is kept. This reads
            // eltadorMaterial.Illumination.Color, so that path is taken only when the target's
            // Illumination is non-null. A target rebuilt from a default material by the kind switch starts
            // with Illumination set to null.
            if( eltadorMaterial.Illumination != null && revitMaterial.Albedo is Eltador.Cad.Materials.TextureAlbedoSettings && revitMaterial.Illumination.Color.Color == GlmSharp.dvec3.Ones )
            {
                // A new settings object is built, so the target's previous IlluminationSettings
                // instance is not modified.
                eltadorMaterial.Illumination = new Eltador.Cad.Materials.IlluminationSettings
                {
                    Color = eltadorMaterial.Illumination.Color,
                    Strength = revitMaterial.Illumination.Strength
                };
            }
            else
            {
                // Also the path for a target rebuilt by the kind switch, whose Illumination starts
                // as null.
                eltadorMaterial.Illumination = revitMaterial.Illumination;
            }
        }
    }
}
