/*
 * Converts each host model material into renderer parameter blocks, producing a dictionary of
 * material and texture parameters keyed by resolved identifier. For every material,
 * CreateMaterialEntry first tries to restore a description stored in the material's attributes and
 * refreshes it from the live host material. If none is stored, GetMaterial builds one from the
 * host color, alpha and texture and then adjusts it by keywords in the material name.
 * AssignMaterial then flattens that description into a MaterialParameter and a TextureParams,
 * resolving each texture slot to a file through the name resolver or the file system.
 * MergeMaterials runs the same path through a second instance that uses a caller-supplied
 * identifier resolver.
 */
namespace LightEditing
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using GlmSharp;
    using Eltador.Sketchup.Plugin.Export;
    using Eltador.RendererApi;
    using Eltador.Materials;
    using System.Windows.Media;

    #endregion

    public class MaterialExporter : IMaterialExporter
    {
        #region Fields

        /// <summary>
        /// Used here only to ask whether a texture image has an alpha channel, which decides
        /// whether a mask texture is created from the diffuse image.
        /// </summary>
        private readonly IFileCopier mFileCopier;
        /// <summary>
        /// Checked for the existence of absolutely addressed texture files; a missing file leaves
        /// the slot's file unset.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Maps both materials and their textures to keys. Material keys index the export
        /// dictionaries, and texture keys feed the name resolver.
        /// </summary>
        private readonly IIdentifierResolver mIdentifierResolver;
        /// <summary>
        /// Builds or looks up the file names written into texture slots, and normalizes mask
        /// texture paths.
        /// </summary>
        private readonly IMaterialNameResolver mNameResolver;
        /// <summary>
        /// Restores a stored material description from a host material's attributes, returning null
        /// when none is present.
        /// </summary>
        private readonly MaterialXmlSerializer mXmlSerializer;
        private readonly ILogger mLogger;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the collaborators without null checks. MergeMaterials relies on this constructor
        /// to clone the exporter with a different identifier resolver.
        /// </summary>
        public MaterialExporter(IFileCopier fileCopier, IFileSystem fileSystem, ILogger logger, IIdentifierResolver identifierResolver, IMaterialNameResolver nameResolver, MaterialXmlSerializer xmlSerializer)
        {
            mFileCopier = fileCopier;
            mFileSystem = fileSystem;
            mIdentifierResolver = identifierResolver;
            mNameResolver = nameResolver;
            mXmlSerializer = xmlSerializer;
            mLogger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Exports every material in the model with plainImages false, so host-sourced texture
        /// slots only get a file when the name resolver already knows a name. Progress reports the
        /// count done and the total after each material, e.g. (1, 3), (2, 3), (3, 3) for three
        /// materials; nothing is reported for an empty model. If two materials resolve to the same
        /// key, the later one overwrites the earlier entry.
        /// </summary>
        public Dictionary<MaterialKey, MaterialExportResult> ExportMaterials(SketchupModel model, Action<Tuple<int, int>> progress)
        {
            Dictionary<MaterialKey, MaterialExportResult> nativeMaterials = new Dictionary<MaterialKey, MaterialExportResult>();

            IMaterial[] materials = model.Materials.GetAllMaterials();
            int materialCurrent = 0;
            foreach (IMaterial material in materials)
            {
                nativeMaterials[mIdentifierResolver.Lookup(material)] = CreateMaterialEntry(material, false);

                progress?.Invoke(new Tuple<int,int>(++materialCurrent, materials.Length));
            }
            return nativeMaterials;
        }
                
        /// <summary>
        /// Same loop as ExportMaterials, but it uses plainImages true, so host-sourced slots always
        /// get a freshly built name, and it checks the token before each material. It runs on the
        /// calling thread. Cancellation throws OperationCanceledException, and the partly filled
        /// dictionary is never returned.
        /// </summary>
        public Dictionary<MaterialKey, MaterialExportResult> ExportMaterialsAsync(SketchupModel model, Action<Tuple<int, int>> progress, CancellationToken cancellationToken)
        {
            Dictionary<MaterialKey, MaterialExportResult> nativeMaterials = new Dictionary<MaterialKey, MaterialExportResult>();

            IMaterial[] materials = model.Materials.GetAllMaterials();
            int materialCurrent = 0;
            foreach (IMaterial material in materials)
            {
                cancellationToken.ThrowIfCancellationRequested();

                nativeMaterials[mIdentifierResolver.Lookup(material)] = CreateMaterialEntry(material, true);

                progress?.Invoke(new Tuple<int, int>(++materialCurrent, materials.Length));
            }
            return nativeMaterials;
        }

        /// <summary>
        /// Opposed to <see cref="ExportMaterialsAsync(SketchupModel, Action{Tuple{int, int}}, CancellationToken)"/> this does not iterate the materials.
        /// </summary>
        public Dictionary<MaterialKey, MaterialExportResult> MergeMaterials(IReadOnlyDictionary<MaterialKey, IMaterial> materials, IIdentifierResolver identifierResolver, CancellationToken cancellationToken)
        {
            // A second exporter is built so that CreateMaterialEntry, and the texture key lookups
            // beneath it, use the supplied identifier resolver instead of this instance's; all
            // other collaborators are shared.
            MaterialExporter materialExporter = new MaterialExporter(mFileCopier, mFileSystem, mLogger, identifierResolver, mNameResolver, mXmlSerializer);
            Dictionary<MaterialKey, MaterialExportResult> nativeMaterials = new Dictionary<MaterialKey, MaterialExportResult>();
            foreach (KeyValuePair<MaterialKey, IMaterial> matEntry in materials)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Keys are taken from the input dictionary as given rather than resolved, and no
                // progress is reported.
                nativeMaterials[matEntry.Key] = materialExporter.CreateMaterialEntry(matEntry.Value, true);
            }

            return nativeMaterials;
        }

        /// <summary>
        /// A stored description wins over defaults. When one exists, it is refreshed from the live
        /// host material so that alpha, texture size and host texture references stay current;
        /// otherwise a fresh one is derived from the host material and its name.
        /// </summary>
        public MaterialExportResult CreateMaterialEntry(IMaterial material, bool plainImages)
        {
            SketchupMaterial sketchupMaterial = mXmlSerializer.LoadFromAttributes(material);
            if (sketchupMaterial == null)
                sketchupMaterial = GetMaterial(material);
            else
                ApplySourceProperties(sketchupMaterial, material);
            return AssignMaterial(material, sketchupMaterial, plainImages);
        }

        /// <summary>
        /// Flattens the description into renderer parameters, starting from the default blocks so
        /// that any field not set here keeps its default value. GENERIC, and any type not in the
        /// switch, keeps the default material type.
        /// </summary>
        public MaterialExportResult AssignMaterial(IMaterial material, SketchupMaterial sketchupMaterial, bool plainImages)
        {
            MaterialParameter materialParams = MaterialParameter.gDefault;

            switch (sketchupMaterial.Type)
            {
                case SketchupMaterialType.FOLIAGE:
                    materialParams.materialType = 3ul;
                    break;
                case SketchupMaterialType.GRASS:
                    materialParams.materialType = 1ul;
                    // A missing grass or water parameter set falls back to the default parameters
                    // rather than failing.
                    materialParams.grassParams = sketchupMaterial.GrassParameters?.ToGrassParams() ?? GrassParams.gDefault;
                    break;
                case SketchupMaterialType.WATER:
                    materialParams.materialType = 2ul;
                    materialParams.waterParams = sketchupMaterial.WaterParameters?.ToWaterParams() ?? WaterParams.gDefault;
                    break;
            }

            materialParams.opacity = (float)sketchupMaterial.Opacity;
            // Colors are 8-bit channels scaled to 0..1, e.g. a red channel of 128 becomes about
            // 0.502 and 255 becomes 1.0.
            materialParams.diffuseColorR = sketchupMaterial.DiffuseColor.R / 255.0f;
            materialParams.diffuseColorG = sketchupMaterial.DiffuseColor.G / 255.0f;
            materialParams.diffuseColorB = sketchupMaterial.DiffuseColor.B / 255.0f;
            materialParams.imageFade = (float)sketchupMaterial.ImageFade;
            materialParams.emissiveColorR = sketchupMaterial.EmissiveColor.R / 255.0f;
            materialParams.emissiveColorG = sketchupMaterial.EmissiveColor.G / 255.0f;
            materialParams.emissiveColorB = sketchupMaterial.EmissiveColor.B / 255.0f;
            materialParams.emissiveStrength = (float)sketchupMaterial.EmissiveStrength;
            materialParams.tintColorR = sketchupMaterial.TintColor.R / 255.0f;
            materialParams.tintColorG = sketchupMaterial.TintColor.G / 255.0f;
            materialParams.tintColorB = sketchupMaterial.TintColor.B / 255.0f;
            materialParams.roughness = (float)sketchupMaterial.Roughness;
            materialParams.metallic = (float)sketchupMaterial.Metallic;
            materialParams.specular = (float)sketchupMaterial.Specular;
            materialParams.refraction = (float)sketchupMaterial.IndexOfRefraction;

            materialParams.isSolidGlass = sketchupMaterial.IsSolidGlass;

            TextureParams textureParams = TextureParams.gDefault;

            // The host texture is passed to every slot because host-sourced slots resolve their
            // file through it. It is null for materials without a texture.
            IComponent texture = material.Texture;
            textureParams.DiffuseTexture = InitTextureSlotParams(texture, sketchupMaterial.DiffuseTexture, plainImages);
            // The mask slot uses the variant that also normalizes the resolved file path.
            textureParams.MaskTexture = InitTextureSlotParamsForMaskTexture(texture, sketchupMaterial.MaskTexture, plainImages);

            // The out overload is used so that bump amount and kind are only set when a bump slot
            // exists and resolved without a path error; otherwise the default bump settings stay.
            if (InitTextureSlotParams(texture, sketchupMaterial.BumpTexture, plainImages, out TextureSlotParams textureSlotParams))
            {
                textureParams.BumpTexture = textureSlotParams;

                // A bump map taken from the host's own texture is marked as a height (bump-kind)
                // map.
                if (sketchupMaterial.BumpTexture.Source == SketchupTextureSource.SKETCHUP)
                    materialParams.bumpMapKind = BumpMapKind.BUMPKIND_BUMP;

                materialParams.bumpAmount = (float)sketchupMaterial.BumpAmount;
            }

            textureParams.RoughnessTexture = InitTextureSlotParams(texture, sketchupMaterial.RoughnessTexture, plainImages);

            return new MaterialExportResult { Material = materialParams, Texture = textureParams };
        }

        /// <summary>
        /// Refreshes a restored description from the live host material. Opacity is copied from
        /// Alpha whether or not the host uses alpha, unlike in GetMaterial.
        /// </summary>
        public void ApplySourceProperties(SketchupMaterial sketchupMaterial, IMaterial material)
        {
            sketchupMaterial.Opacity = material.Alpha;

            IComponent texture = material.Texture;
            if (texture != null)
            {
                sketchupMaterial.TextureWidth = texture.Width;
                sketchupMaterial.TextureHeight = texture.Height;
            }

            // The diffuse texture comes first in this array so that the other slots copy its
            // already updated size. E.g. with a host texture of 2 by 3, diffuse becomes 2 by 3,
            // and a non-explicit bump slot then follows it. Slots with an explicit transformation
            // keep their own size.
            foreach (SketchupTexture sketchupTexture in new[] { sketchupMaterial.DiffuseTexture, sketchupMaterial.MaskTexture, sketchupMaterial.BumpTexture, sketchupMaterial.RoughnessTexture })
            {
                if (sketchupTexture == null || sketchupTexture.UseExplicitTransformation)
                    continue;

                if (sketchupTexture == sketchupMaterial.DiffuseTexture)
                {
                    sketchupTexture.Width = sketchupMaterial.TextureWidth;
                    sketchupTexture.Height = sketchupMaterial.TextureHeight;
                }
                else
                {
                    // Without a diffuse texture, the other slots fall back to the material's
                    // texture size.
                    sketchupTexture.Width = sketchupMaterial.DiffuseTexture?.Width ?? sketchupMaterial.TextureWidth;
                    sketchupTexture.Height = sketchupMaterial.DiffuseTexture?.Height ?? sketchupMaterial.TextureHeight;
                }
            }

            // For colored materials, or when the host has no texture, every slot whose source is
            // the host texture is cleared and the diffuse color is taken from the host. Slots with
            // other sources are kept.
            if (material.MaterialType == MaterialKind.COLORED || texture == null)
            {
                foreach(SketchupTextureSlot textureSlot in TextureSlotRegistry<SketchupTextureSlot>.GetValues())
                {
                    SketchupTexture slotTexture = sketchupMaterial.GetTexture(textureSlot);
                    if (slotTexture?.Source == SketchupTextureSource.SKETCHUP)
                        sketchupMaterial.SetTexture(textureSlot, null);
                }
                sketchupMaterial.DiffuseColor = Color.FromRgb(
                    material.Color.Red,
                    material.Color.Green,
                    material.Color.Blue);
            }
            else
            {
                // Textured materials gain a host-sourced diffuse slot only when none is stored, so
                // a stored diffuse image is kept; image fade is reset to 1 along with it.
                if (sketchupMaterial.DiffuseTexture == null)
                {
                    sketchupMaterial.ImageFade = 1.0d;
                    sketchupMaterial.DiffuseTexture = new SketchupTexture
                    {
                        Brightness = 1.0d,
                        Source = SketchupTextureSource.SKETCHUP,
                        Filepath = texture.Filepath,
                        UseExplicitTransformation = false,
                        Width = texture.Width,
                        Height = texture.Height,
                    };
                }

                // A host-sourced mask is added from the same image only when none is stored and
                // the image has an alpha channel.
                if (sketchupMaterial.MaskTexture == null)
                {
                    if (mFileCopier.IsImageWithAlpha(texture.Filepath))
                    {
                        sketchupMaterial.MaskTexture = new SketchupTexture
                        {
                            Brightness = 1.0d,
                            Source = SketchupTextureSource.SKETCHUP,
                            Filepath = texture.Filepath,
                            UseExplicitTransformation = false,
                            Width = texture.Width,
                            Height = texture.Height,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new description for a host material that has no stored one. Roughness and
        /// specular come from the renderer defaults, and opacity is 1 unless the host uses alpha.
        /// Texture size defaults to the converted value of 1.0 until a host texture supplies its
        /// own.
        /// </summary>
        public SketchupMaterial GetMaterial(IMaterial material)
        {
            Color diffuseColor = Color.FromRgb(
                material.Color.Red,
                material.Color.Green,
                material.Color.Blue);

            MaterialParameter materialParams = MaterialParameter.gDefault;
            SketchupMaterial sketchupMaterial = new SketchupMaterial
            {
                Type = SketchupMaterialType.GENERIC,
                Opacity = material.UsesAlpha ? material.Alpha : 1.0d,
                DiffuseColor = diffuseColor,
                ImageFade = 1.0d,
                EmissiveColor = Colors.White,
                IndexOfRefraction = 1.0d,
                Roughness = materialParams.roughness,
                BumpAmount = 3.0d,
                Specular = materialParams.specular,
                TextureWidth = UnitConverter.ConvToMeter(1.0),
                TextureHeight = UnitConverter.ConvToMeter(1.0),
                TintColor = Colors.White,
            };

            if (sketchupMaterial.Opacity < 1.0f)
            {
                //Beautify transparency, similar to how default SketchUp materials work (they tend to have almost no roughness at all)
                sketchupMaterial.Roughness = 0.0d;
            }

            // Only TEXTURED and ALPHATEXTURE kinds that have a texture get a host-sourced diffuse
            // slot. When the image has alpha, they also get a mask slot with the same file and
            // size.
            if (material.MaterialType == MaterialKind.TEXTURED || material.MaterialType == MaterialKind.ALPHATEXTURE)
            {
                IComponent texture = material.Texture;
                if (texture != null)
                {
                    sketchupMaterial.TextureWidth = texture.Width;
                    sketchupMaterial.TextureHeight = texture.Height;
                    sketchupMaterial.DiffuseTexture = new SketchupTexture
                    {
                        Brightness = 1.0d,
                        Source = SketchupTextureSource.SKETCHUP,
                        Filepath = texture.Filepath,
                        UseExplicitTransformation = false,
                        Width = texture.Width,
                        Height = texture.Height,
                    };
                    if (mFileCopier.IsImageWithAlpha(texture.Filepath))
                    {
                        sketchupMaterial.MaskTexture = new SketchupTexture
                        {
                            Brightness = 1.0d,
                            Source = SketchupTextureSource.SKETCHUP,
                            Filepath = texture.Filepath,
                            UseExplicitTransformation = false,
                            Width = texture.Width,
                            Height = texture.Height,
                        };
                    }
                }
            }

            // Name keywords are applied after the transparency roughness reset, so a keyword's
            // roughness replaces the zero; e.g. a transparent material classified as MATTE ends
            // with roughness 0.5.
            InitMaterialByNameSchema(material.Name, sketchupMaterial);

            // Runs after the name schema, so this check sees the keyword roughness. The
            // transparent MATTE example above becomes solid glass, while a transparent material
            // whose family sets no roughness keeps roughness 0 and does not.
            if (sketchupMaterial.Opacity < 1.0f)
            {
                //only set glass using opacity if roughness is given otherwise it might be plexi glass
                //plexiglass is translucent mirrors (colored)
                //glass is transparent (but opacity alone seems to take care of this)
                if (sketchupMaterial.Roughness > 0)
                    sketchupMaterial.IsSolidGlass = true;
            }

            return sketchupMaterial;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves the mask slot like the other slots, then replaces the file with the name
        /// resolver's normalized form. Because &amp;&amp; binds tighter than ||, the replacement
        /// happens for any host-sourced mask whatever the normalized result is, and for other
        /// sources only when that result is non-empty. On failure, the default slot parameters are
        /// returned.
        /// </summary>
        private TextureSlotParams InitTextureSlotParamsForMaskTexture(IComponent texture, SketchupTexture sketchupTexture, bool plainImages)
        {
            if (InitTextureSlotParams(texture, sketchupTexture, plainImages, out TextureSlotParams textureSlotParams))
            {
                string materialDirectory = mNameResolver.Normalize(textureSlotParams.File);
                if (sketchupTexture != null && sketchupTexture.Source == SketchupTextureSource.SKETCHUP ||
                    !string.IsNullOrEmpty(materialDirectory))
                {
                    textureSlotParams.File = materialDirectory;
                }
            }
            return textureSlotParams;
        }

        /// <summary>
        /// Returns the default slot parameters when the slot is absent or its path is too long.
        /// </summary>
        private TextureSlotParams InitTextureSlotParams(IComponent texture, SketchupTexture sketchupTexture, bool plainImages)
        {
            if (InitTextureSlotParams(texture, sketchupTexture, plainImages, out TextureSlotParams textureSlotParams))
                return textureSlotParams;

            return TextureSlotParams.gDefault;
        }

        /// <summary>
        /// Returns false only for a null slot or a PathTooLongException. Otherwise it returns true
        /// even when no file was found, leaving File at its default, so callers still apply
        /// brightness, inversion and scale.
        /// </summary>
        private bool InitTextureSlotParams(IComponent texture, SketchupTexture sketchupTexture, bool plainImages, out TextureSlotParams textureSlotParams)
        {
            textureSlotParams = TextureSlotParams.gDefault;
            if (sketchupTexture == null)
                return false;

            try
            {
                if (sketchupTexture.Source == SketchupTextureSource.SKETCHUP)
                {
                    if (texture != null)
                    {
                        MaterialKey textureKey = mIdentifierResolver.Lookup(texture);
                        // With plainImages, a name is always built; otherwise the slot gets a file
                        // only if the name resolver already has one for this texture.
                        if (plainImages)
                        {
                            string materialFileName = mNameResolver.BuildName(texture, textureKey, true);
                            textureSlotParams.File = materialFileName;
                        }
                        else
                        {
                            if (mNameResolver.TryGetName(texture, textureKey, true, out string path))
                            {
                                textureSlotParams.File = path;
                            }
                        }
                    }
                }
                else if (sketchupTexture.Source == SketchupTextureSource.TEXTURE_PATH_ABSOLUTE)
                {
                    // Absolute paths are used as stored, and only if the file exists.
                    if (mFileSystem.Exists(sketchupTexture.Filepath))
                        textureSlotParams.File = sketchupTexture.Filepath;
                }
            }
            catch (PathTooLongException e)
            {
                // The error is logged and the slot is reported as absent, instead of the exception
                // ending the export.
                Log.Write(mLogger, e, null, LogLevel.Error);

                return false;
            }

            textureSlotParams.Brightness = (float)sketchupTexture.Brightness;
            textureSlotParams.IsInverted = sketchupTexture.IsInverted;
            // Scales texture coordinates by the reciprocal of the slot's size, e.g. width 2 and
            // height 4 give factors 0.5 and 0.25. A zero width or height gives an infinite factor
            // in double arithmetic.
            textureSlotParams.Transformation = new mat3((float)(1.0d / sketchupTexture.Width), 0.0f,     0.0f,
                                                        0.0f,     (float)(1.0d / sketchupTexture.Height), 0.0f,
                                                        0.0f,     0.0f,     1.0f);

            return true;
        }

        /// <summary>
        /// Adjusts the description by the keyword family classified from the material name. The
        /// water, foliage and grass families change only the type, the others set surface
        /// properties, and a family not listed leaves the description unchanged.
        /// </summary>
        private void InitMaterialByNameSchema(string materialName, SketchupMaterial sketchupMaterial)
        {
            MaterialKeywordFamily matKeywordFamily = MaterialKeywordClassifier.GetMaterialKeywordFamily(materialName);

            switch (matKeywordFamily)
            {
                case MaterialKeywordFamily.WATER:
                    sketchupMaterial.Type = SketchupMaterialType.WATER;
                    break;
                case MaterialKeywordFamily.FOLIAGE:
                    sketchupMaterial.Type = SketchupMaterialType.FOLIAGE;
                    break;
                case MaterialKeywordFamily.GRASS:
                    sketchupMaterial.Type = SketchupMaterialType.GRASS;
                    break;
                case MaterialKeywordFamily.GLASS:
                    sketchupMaterial.Metallic = 0.0f;
                    sketchupMaterial.Roughness = 0.7d;
                    sketchupMaterial.IsSolidGlass = true;
                    break;
                case MaterialKeywordFamily.GLOSSY_Plastic:
                    sketchupMaterial.Metallic = 0.0f;
                    sketchupMaterial.Roughness = 0.0f;
                    break;
                case MaterialKeywordFamily.PLASTIC:
                    sketchupMaterial.Metallic = 0.0f;
                    sketchupMaterial.Roughness = 0.0f;
                    sketchupMaterial.Specular = 0.8f;
                    break;
                case MaterialKeywordFamily.METALLIC_GLOSSY:
                    sketchupMaterial.Metallic = 1.0f;
                    sketchupMaterial.Roughness = 0.0f;
                    break;
                case MaterialKeywordFamily.METALLIC:
                    sketchupMaterial.Metallic = 1.0f;
                    sketchupMaterial.Roughness = 0.3f;
                    break;
                case MaterialKeywordFamily.CERAMIC:
                    sketchupMaterial.Roughness = 0.02f;
                    break;
                case MaterialKeywordFamily.GLOSSY:
                    sketchupMaterial.Roughness = 0.1f;
                    break;
                case MaterialKeywordFamily.MATTE:
                    sketchupMaterial.Roughness = 0.5f;
                    break;
                case MaterialKeywordFamily.CARPET:
                    sketchupMaterial.Roughness = 0.8f;
                    break;
                case MaterialKeywordFamily.STUCCO:
                    sketchupMaterial.Roughness = 0.2f;
                    break;
                case MaterialKeywordFamily.LIGHT:
                    // Light materials emit in their own diffuse color at a strength of 5000.
                    sketchupMaterial.EmissiveColor = sketchupMaterial.DiffuseColor;
                    sketchupMaterial.EmissiveStrength = 5000.0d;
                    break;
            }
        }

        #endregion
    }
}
