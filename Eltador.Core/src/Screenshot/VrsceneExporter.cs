/*
 * Builds a V-Ray scene from an exported CAD model tree, its materials, camera, sun and horizon
 * settings, and either writes it to a .vrscene file or returns it as text. Both public entry
 * points go through ImportEltadorSceneIntoVRayRenderer. That method resets the per-export caches
 * and imports scene settings (resolution, exposure, camera, sun, environment). It then registers
 * every world material as a named BRDF, walks each added model to emit lights, asset geometry and
 * plain geometry, and finally adds an optional section plane. The instance fields that cache
 * meshes and materials are cleared at the start of each import, so their contents belong to one
 * export at a time. Every transform passes through AxisFlip3X3 before reaching the importer.
 */
using Eltador.Assets;
using Eltador.BasicTypes;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.Views;
using Eltador.ExtensionMethods;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.Materials;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using Eltador.Renderer;
using Eltador.Settings;
using Eltador.WebServices.Extensions;
using Eltador.WorldExport;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Material = EltadorVRayConv.Material;
using Mesh = EltadorVRayConv.Mesh;


namespace Eltador.Screenshot
{
    /// <summary>
    /// Holds per-export caches as instance state, so one instance carries the state of the export
    /// it is currently running.
    /// </summary>
    public class VrsceneExporter
    {
        /// <summary>
        /// Reported to the importer as the engine type inside the export info built by
        /// FetchExportInfo.
        /// </summary>
        private const string EltadorExporterEngineType = "eltador";
        /// <summary>
        /// Divides the SkyboxNormalizeBrightness setting in HandleBrightnessNormalization; for
        /// example, a setting of 61.2 becomes a target of 2.
        /// </summary>
        private const float HdrCompression = 30.6f;
        /// <summary>
        /// Multiplies every brightness normalization result, so the plain no-sun-spot case yields
        /// exactly 0.00306.
        /// </summary>
        private const float HdrBrightnessConversionFactor = 0.00306f;

        private const float MinPitchOffset = 0.002f;
        /// <summary>
        /// Divides the orthographic half-width in ParseSceneSettings; a half-width of 10 with
        /// aspect 1 gives an OrthographicWidth of 0.1.
        /// </summary>
        private const double FocusDistance = 100.0;
        /// <summary>
        /// Every parsed material gets this same grass density, whatever its grass parameters say.
        /// </summary>
        private const int GrassDensity = 3000;

        private readonly ILogger _logger;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly CadMaterialConverter _cadMaterialConverter;

        private readonly IEltadorInstance _eltador;
        private readonly EltadorSettings.HorizonTexturesProvider _horizonTexturesProvider;
        private readonly AssetsModernApi.IAssetRendererDataProvider _assetRendererDataProvider;
        private readonly AssetLoader _assetLoader;
        private readonly IAssetLibrarySourceState _assetLibrarySourceState;
        private readonly IAssetComponentResolver _assetComponentResolver;
        private readonly ICadEnvironment _cadEnvironment;
        private readonly IProductVersionReader _productVersionReader;

        /// <summary>
        /// Set only by Export, from the output file extension, and read by ParseSceneSettings as
        /// NoExposure; ExportToString does not assign it.
        /// </summary>
        private bool _exrOutput;
        private readonly SunPositionCalculator _sunPositionCalculator;
        /// <summary>
        /// Keyed by the exported asset together with its parametric options string, so each variant
        /// of an asset is loaded from disk once per export and later instances reuse the loaded
        /// model data and materials.
        /// </summary>
        private readonly Dictionary<(Cad.ExportedWorld.ExportedAsset, string), (AssetModelData, AssetLoader.NewMaterial[])> _assetCache = new Dictionary<(Cad.ExportedWorld.ExportedAsset, string), (AssetModelData, AssetLoader.NewMaterial[])>();
        /// <summary>
        /// Maps a model definition id to the name of the mesh created for it, so further instances
        /// of the same definition only add a node that points at the existing mesh.
        /// </summary>
        private readonly Dictionary<ExportId, string> _meshCache = new Dictionary<ExportId, string>();
        private readonly dvec3 _zAxis = new dvec3(0, 0, 1);
        /// <summary>
        /// Keyed by the list of materials a mesh uses and compared through ListComparer rather than
        /// by reference, so geometries whose lists match reuse one material or one multi-material.
        /// </summary>
        private readonly Dictionary<List<ExportId>, string> _vrayMaterials = new Dictionary<List<ExportId>, string>(new Comparer.ListComparer<ExportId>());
        /// <summary>
        /// Gives each distinct asset material identity the integer id handed out by the callback in
        /// TryExtractGeometryAndMaterials.
        /// </summary>
        private readonly Dictionary<Eltador.WorldTransfer.AssetMaterialId, int> _loadedVrayMaterials = new Dictionary<Eltador.WorldTransfer.AssetMaterialId, int>();

        /// <summary>
        /// Next integer id for a newly seen asset material; it starts at 1 and is reset to 1 at
        /// every import.
        /// </summary>
        private int _loadedVrayMaterialId = 1;

        /// <summary>
        /// Only stores the injected services; the sun position calculator is the one collaborator
        /// the exporter creates itself.
        /// </summary>
        public VrsceneExporter(ILogger logger,
            IFileSystemProvider fileSystemProvider,
            EltadorSettings.HorizonTexturesProvider horizonTexturesProvider,
            CadMaterialConverter cadMaterialConverter,
            IEltadorInstance eltador,
            AssetsModernApi.IAssetRendererDataProvider assetRendererDataProvider,
            AssetLoader assetLoader,
            IAssetLibrarySourceState assetLibrarySourceState,
            IAssetComponentResolver assetComponentResolver,
            ICadEnvironment cadEnvironment,
            IProductVersionReader productVersionReader)
        {
            _logger = logger;
            _fileSystemProvider = fileSystemProvider;
            _horizonTexturesProvider = horizonTexturesProvider;
            _cadMaterialConverter = cadMaterialConverter;

            _eltador = eltador;
            _sunPositionCalculator = new SunPositionCalculator();

            _assetRendererDataProvider = assetRendererDataProvider;
            _assetLoader = assetLoader;
            _assetLibrarySourceState = assetLibrarySourceState;
            _assetComponentResolver = assetComponentResolver;
            _cadEnvironment = cadEnvironment;
            _productVersionReader = productVersionReader;
        }

        /// <summary>
        /// Writes the scene to disk with embedded textures forced on, and disposes the importer
        /// once the file is written.
        /// </summary>
        public void Export(
            string filename,
            ExportedModelInstance geometry,
            Dictionary<ExportId, WorldGraphMaterial> materials,
            Camera camera,
            SunPosition sunPosition,
            SectionPlane sectionPlane,
            EltadorSettings.SettingsData settings,
            Dictionary<AssetReference, string> assetNames,
            EltadorVRayConv.QualityLevel renderQuality = EltadorVRayConv.QualityLevel.QualityLevel_MatchSettings,
            bool useEnvironmentFog = false,
            bool copyRelatedFiles = true,
            bool hexLists = true,
            CancellationToken cancellationToken = default
        )
        {
            // This flag has to be set before the import because ParseSceneSettings copies it into
            // NoExposure. The comparison is exact and case-sensitive: "shot.exr" gives true, while
            // "shot.EXR" and "shot.png" give false.
            _exrOutput = Path.GetExtension(filename) == ".exr";

            // The using block disposes the importer after ExportToFile, including when
            // cancellation throws during the import.
            using (var vrImporter = ImportEltadorSceneIntoVRayRenderer(geometry, materials, camera, sunPosition, sectionPlane, settings, assetNames, renderQuality, useEnvironmentFog, true, cancellationToken))
            {

                // Despite its name, this variable holds the given path with its extension
                // replaced: "shot.exr" becomes "shot.vrscene".
                var pathWithoutExtension = Path.ChangeExtension(filename, ".vrscene");
                _logger.LogInformation($"[VRScene] Exporting scene to file '{pathWithoutExtension}'");

                // copyRelatedFiles and hexLists are passed straight to the importer and are not
                // interpreted here.
                vrImporter.ExportToFile(pathWithoutExtension, copyRelatedFiles, hexLists);
            }
        }

        /// <summary>
        /// Runs the same import pipeline as Export but takes no cancellation token and leaves
        /// _exrOutput as it was; embedAllTextures arrives in the scene settings as
        /// ForceRawTextures.
        /// </summary>
        public string ExportToString(
            ExportedModelInstance geometry,
            Dictionary<ExportId, WorldGraphMaterial> materials,
            Camera camera,
            SunPosition sunPosition,
            SectionPlane sectionPlane,
            EltadorSettings.SettingsData settings,
            Dictionary<AssetReference, string> assetNames,
            EltadorVRayConv.QualityLevel renderQuality = EltadorVRayConv.QualityLevel.QualityLevel_MatchSettings,
            bool useEnvironmentFog = false,
            bool embedAllTextures = true
        )
        {
            using (var vrImporter = ImportEltadorSceneIntoVRayRenderer(geometry, materials, camera, sunPosition, sectionPlane, settings, assetNames, renderQuality, useEnvironmentFog, embedAllTextures))
            {
                _logger.LogInformation($"[VRScene] Exporting scene to string buffer");
                // Only the scene text of the importer's result is returned to the caller.
                var result = vrImporter.ExportToString(true);
                return result.VRaySceneString;
            }
        }

        /// <summary>
        /// The order of steps matters. Caches are cleared, settings are imported, and all materials
        /// become BRDFs before any geometry is converted, because the geometry converters look up
        /// BRDF names in vrayBrdfs. The caller's materials dictionary is modified: it gains an
        /// entry for ExportId.Empty.
        /// </summary>
        private EltadorVRayConv.Importer ImportEltadorSceneIntoVRayRenderer(ExportedModelInstance geometry,
            Dictionary<ExportId, WorldGraphMaterial> materials,
            Camera camera,
            SunPosition sunPosition,
            SectionPlane sectionPlane,
            EltadorSettings.SettingsData settings,
            Dictionary<AssetReference, string> assetNames,
            EltadorVRayConv.QualityLevel renderQuality,
            bool useEnvironmentFog,
            bool embedAllTextures = true,
            CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("[VRScene] Start VRScene export.");

            // Clearing every cache and restarting the material id at 1 keeps meshes, material
            // names and asset ids from one export out of the next export on this instance.
            _assetCache.Clear();
            _meshCache.Clear();
            _vrayMaterials.Clear();
            _loadedVrayMaterials.Clear();
            _loadedVrayMaterialId = 1;

            //Empty Material Fallback
            //  Definition of the 0/empty ExportId for missing materials
            materials[ExportId.Empty] = new WorldGraphMaterial { MainMaterial = MaterialConstants.CreateFallbackMaterial(null) };

            //export specific functions
            var vrImporter = new EltadorVRayConv.Importer(FetchExportInfo());

            // ParseSun and ParseEnvironment fill further fields of sceneSettings and sceneFiles by
            // reference, so both must run before ImportSceneSettings hands them to the importer.
            var sceneSettings = ParseSceneSettings(ref settings, camera, renderQuality, useEnvironmentFog, embedAllTextures);
            var sceneFiles = new EltadorVRayConv.SceneFiles();
            // The sun is parsed before the environment, which lets a skybox sun spot in
            // ParseEnvironment overwrite the SunTransform set here.
            ParseSun(ref sceneSettings, sunPosition);
            ParseEnvironment(ref sceneSettings, ref sceneFiles, settings);
            vrImporter.ImportSceneSettings(sceneSettings, sceneFiles);

            // Filled by ParseMaterials with world material ids and extended by ConvertAsset with
            // asset material ids; GetOrCreateSuitableMaterial reads it when building node
            // materials.
            var vrayBrdfs = new Dictionary<ExportId, string>();
            ParseMaterials(ref materials, ref vrImporter, ref vrayBrdfs);

            _logger.LogInformation("[VRScene] Parsing Geometry & Lights.");
            // Comparing the tree against a null previous tree makes the added models the models to
            // export; ToArray takes a snapshot before any conversion runs.
            foreach (var model in new TreeDifferences(null, geometry).AddedModels.ToArray())
            {
                // Cancellation is checked once per model, so one large model finishes converting
                // before a request takes effect.
                cancellationToken.ThrowIfCancellationRequested();

                // The evaluated path transform is the model's placement in world space, and it is
                // passed unchanged to the geometry converter.
                var modelTransformToGlobal = model.EvaluatedPath.Transform;
                switch (model.Definition.Content)
                {
                    case ExportedLight light:
                        _logger.LogDebug($"[VRScene] Parsing light {model.Path}");
                        ConvertLight(model, light, vrImporter, materials);
                        break;
                    case ExportedAsset asset:
                        _logger.LogDebug($"[VRScene] Parsing asset {model.Path}");
                        ConvertAsset(model, asset, vrImporter, vrayBrdfs, assetNames);
                        break;
                    case ExportedGeometry exportedGeometry:
                        _logger.LogDebug($"[VRScene] Parsing model {model.Path}");
                        ConvertExportedGeometry(vrImporter, vrayBrdfs, model, modelTransformToGlobal, exportedGeometry);
                        break;
                    // Content types other than lights, assets and geometry produce no scene node,
                    // only this log line.
                    default:
                        _logger.LogInformation($"No parsing done for {model.Path}");
                        break;
                }
            }

            // Builds a frame whose third column is the plane normal and whose origin is the normal
            // scaled by the plane's w component. With normal (0,0,1) and w 2, right becomes
            // (-1,0,0), up becomes (0,-1,0) and offset becomes (0,0,2).
            if (sectionPlane is ExplicitSectionPlane explicitSectionPlane)
            {
                // Takes the xyz part of the plane vector as the normal; its w component gives the
                // distance along that normal used for the offset.
                var normal = new dvec3(explicitSectionPlane.SectionPlane);
                var offset = normal * explicitSectionPlane.SectionPlane.w;
                var right = dvec3.Cross(normal, dvec3.UnitY);
                var up = dvec3.Cross(normal, right);
                var rotation = new dmat3(right, up, normal);
                // A normal nearly parallel to the Y axis would make the cross product with UnitY
                // collapse towards zero, so for |dot| > 0.99 the frame is rebuilt against UnitZ.
                // For example, normal (0,1,0) gives right (1,0,0) and up (0,0,-1).
                if (Math.Abs(dvec3.Dot(normal, dvec3.UnitY)) > 0.99f)
                {
                    right = dvec3.Cross(normal, dvec3.UnitZ);
                    up = dvec3.Cross(normal, right);
                    rotation = new dmat3(right, up, normal);
                }

                var sectionPlaneTransform = ToTransformZUP(rotation, offset);
                // The node name is fixed, so a scene carries at most one section plane.
                vrImporter.CreateSectionPlane("SectionPlane_@01", sectionPlaneTransform);
            }

            _logger.LogInformation("[VRScene] Finished parsing scene data.");
            return vrImporter;
        }

        /// <summary>
        /// Identifies the exporter and host application to the importer; HostAppVersion stays null
        /// when the CAD environment reports no version information.
        /// </summary>
        private EltadorVRayConv.EngineExportInfo FetchExportInfo()
        {
            var exporterVersion = _productVersionReader.ReadVersion();

            return new EltadorVRayConv.EngineExportInfo
            {
                EngineType = EltadorExporterEngineType,
                ExporterVersion = exporterVersion,
                HostAppName = _cadEnvironment.HostBrandName,
                HostAppVersion = _cadEnvironment.CadVersionInformation?.ToSemanticString(),
            };
        }

        /// <summary>
        /// The light colour comes from the albedo of the model's front material first, then from
        /// the light's own colour, and falls back to white when neither is set.
        /// </summary>
        private void ConvertLight(PathedModelDefinition model, ExportedLight light, EltadorVRayConv.Importer vrImporter, Dictionary<ExportId, WorldGraphMaterial> materials)
        {
            var color = EltadorVRayConv.ApiColor.White;
            // The indexer needs the front material id to be present in materials; the
            // ExportId.Empty fallback added at the start of the import covers the empty id.
            var colorSource = materials[model.EvaluatedPath.FrontMaterial].MainMaterial.GetAlbedoColor();
            if (colorSource != null)
            {
                color = ToApiColor(colorSource);
            }
            else if (light.Color != null)
            {
                // ToApiColor casts its source to ExplicitColor, so the light colour must be of
                // that kind.
                color = ToApiColor((ColorSource)light.Color.Value);
            }
            // Scaling the local Z axis by -1 flips the light's local frame before the world
            // transform and the Z-up conversion are applied.
            AddLight(vrImporter, model, light, color, model.EvaluatedPath.Transform * dmat4.Scale(1, 1, -1));
        }

        /// <summary>
        /// People assets are skipped. The model data of every other asset is loaded once per
        /// variant, its materials are registered under the asset's display name, and the result is
        /// converted into ExportedGeometry and passed to the same geometry converter as plain
        /// models, with the asset name as scene name.
        /// </summary>
        private void ConvertAsset(
            PathedModelDefinition model,
            ExportedAsset asset,
            EltadorVRayConv.Importer vrImporter,
            Dictionary<ExportId, string> vrayBrdfs,
            Dictionary<AssetReference, string> assetNames)
        {
            var modelTransformToGlobal = model.EvaluatedPath.Transform;

            // People assets produce no mesh, material or node at all; the only trace is this log
            // line.
            if (PeopleAssets.IsPeopleAsset(asset.Id))
            {
                _logger.LogInformation($"Did not parse asset {asset.Id} due to missing licensing.");
                return;
            }

            AssetModelData modelData;
            AssetLoader.NewMaterial[] materials;

            // The parametric options string is part of the key, so two configurations of one asset
            // are loaded and cached separately.
            var assetKey = (asset, model.EvaluatedPath.AssetParametricOptionsData);
            if (_assetCache.TryGetValue(assetKey, out var cacheEntry))
            {
                (modelData, materials) = cacheEntry;
            }
            else
            {
                // A failed load is not cached, so every later instance of the same variant tries
                // the load again and also produces no node.
                if (!TryExtractGeometryAndMaterials(asset, model.EvaluatedPath.AssetParametricOptionsData, out modelData, out materials))
                {
                    return;
                }
                _assetCache[assetKey] = (modelData, materials);
            }

            var assetReference = new AssetReference
            {
                Id = asset.Id,
                AssetSource = asset.Source
            };
            // Names come from the caller's map when present. Otherwise they are generated: a
            // remote asset with id 42 becomes "Eltador Asset 42" and any other source becomes
            // "Custom Eltador Asset 42".
            if (!assetNames.TryGetValue(assetReference, out var assetName))
            {
                assetName = asset.Source == Cad.Assets.AssetSourceType.Remote ? $"Eltador Asset {asset.Id}" : $"Custom Eltador Asset {asset.Id}";
            }

            // Materials are imported on every call, cache hits included, and each import receives
            // a fresh GUID name. The vrayBrdfs entry for an id is overwritten, so later meshes
            // refer to the most recently imported copy.
            foreach (var newMaterial in materials)
            {
                var brdfName = GenerateUniqueVrayMaterialName(newMaterial.Material.Name);
                var materialDescription = assetName + " / " + newMaterial.Material.Name;
                // A mapping is recorded only when the importer returns 0. An id left out here
                // makes the vrayBrdfs lookup in GetOrCreateSuitableMaterial throw for any face
                // that uses it.
                if (vrImporter.ImportMaterial(brdfName, ParseMaterial(newMaterial.Material), materialDescription) == 0)
                {
                    // The key wraps the loader's integer material id the same way ConvertModelData
                    // wraps each index collector's MaterialId, so faces and BRDFs with the same
                    // integer meet in vrayBrdfs.
                    vrayBrdfs[new ExportId(new SimpleAssetMaterialId(newMaterial.Id))] = brdfName;
                }
            }

            // Returns null when the loaded data has no vertices, and the asset then gets no node.
            var exportedGeometry = ConvertModelData(modelData);

            if (exportedGeometry == null)
            {
                _logger.LogDebug($"Asset conversion canceled due to missing model data.");
                return;
            }

            ConvertExportedGeometry(vrImporter, vrayBrdfs, model, modelTransformToGlobal, exportedGeometry, assetName);
        }

        /// <summary>
        /// Turns every world material, including the Empty fallback, into an importer BRDF. The
        /// BRDF is named from the material id plus a GUID and described by the converted material's
        /// name.
        /// </summary>
        private void ParseMaterials(ref Dictionary<ExportId, WorldGraphMaterial> materials, ref EltadorVRayConv.Importer vrImporter, ref Dictionary<ExportId, string> vrayBrdfs)
        {
            _logger.LogInformation("[VRScene] Parsing Materials.");
            foreach (var material in materials)
            {
                var brdfName = GenerateUniqueVrayMaterialName(material.Key.ToString());
                // CadMaterialConverter produces the intermediate ExportedMaterial that
                // ParseMaterial maps field by field onto the V-Ray material.
                var exportedMaterial = _cadMaterialConverter.Convert(material.Value.MainMaterial);
                var materialDescription = exportedMaterial.Name;
                if (vrImporter.ImportMaterial(brdfName, ParseMaterial(exportedMaterial), materialDescription) == 0)
                {
                    vrayBrdfs[material.Key] = brdfName;
                }
            }
        }

        /// <summary>
        /// Reads the setting of type S and returns its Value. When TryGetValue reports the setting
        /// as absent, the DefaultValue of whatever the out variable holds is returned instead.
        /// </summary>
        private static T GetSettingOrDefault<S, T>(EltadorSettings.SettingsData settings) where S : EltadorSettings.SingleValueObject<T>
        {
            if (!settings.TryGetValue(out S setting))
            {
                return setting.DefaultValue;
            }
            return setting.Value;
        }

        /// <summary>
        /// Splits asset model data into one face per index collector. Each face holds only the
        /// vertex range its indices span, re-based to start at zero. It returns null when there are
        /// no vertices.
        /// </summary>
        private ExportedGeometry ConvertModelData(AssetModelData modelData)
        {
            var exportedFaces = new List<ExportedFace>();
            if (modelData.Vertices == null)
            {
                return null;
            }

            // Convert to ExportedGeometry
            foreach (var indexCollector in modelData.IndexCollectors)
            {
                var materialDefinition = new ExportId(new SimpleAssetMaterialId(indexCollector.MaterialId));
                // A negative backside id means the collector has no back material, and NoMaterial
                // later keeps its triangles out of the back-face lists.
                var backsideMaterialDefinition = indexCollector.BacksideMaterialId < 0 ? ExportId.NoMaterial : new ExportId(new SimpleAssetMaterialId(indexCollector.BacksideMaterialId));

                // An index list of 10,11,12,12,11,13 gives min 10 and a count of 4, so the face
                // copies vertices 10 to 13 and its indices become 0,1,2,2,1,3. An empty index list
                // makes Min throw. Vertices inside the range are copied even if no triangle uses
                // them.
                var minIndex = indexCollector.Indices.Min();
                var numIndices = indexCollector.Indices.Max() - minIndex + 1;

                // Each face gets a new random id. Normals and UVs stay null when the model data
                // has none, and CreateVrayMesh skips null arrays.
                var exportedFace = new ExportedFace
                {
                    IsLayerVisible = true,
                    IsVisible = true,
                    Id = new ExportId(Guid.NewGuid()),

                    Points = modelData.Vertices.Skip(minIndex).Take(numIndices).ToArray(),
                    Normals = modelData.Normals?.Skip(minIndex).Take(numIndices).ToArray(),
                    UvsFront = modelData.Uvs?.Skip(minIndex).Take(numIndices).ToArray(),

                    TriangleIndices = indexCollector.Indices.Select(x => x - minIndex).ToArray(),

                    MaterialFront = materialDefinition,
                    MaterialBack = backsideMaterialDefinition,
                };
                exportedFaces.Add(exportedFace);
            }

            return new ExportedGeometry
            {
                Faces = exportedFaces.ToArray()
            };
        }

        /// <summary>
        /// Resolves the data file for an asset variant and loads its package. On success it builds
        /// model data whose materials are numbered through the callback. When no path exists or the
        /// file is missing, both outputs are null and the result is false.
        /// </summary>
        private bool TryExtractGeometryAndMaterials(ExportedAsset asset, string parametricOptionsData, out AssetModelData modelData, out AssetLoader.NewMaterial[] materials)
        {
            var modelKey = new AssetModelKey(asset.Id, asset.Source, parametricOptionsData);
            // Prefers the id the renderer data provider finds for the key and otherwise uses the
            // key's own variant id; both ids are passed to LoadAssetPackage.
            var variantId = _assetRendererDataProvider.FindAssetId(modelKey) ?? modelKey.VariantId;
            var assetDataPath = ToAssetRendererDataPath(modelKey);

            if (string.IsNullOrWhiteSpace(assetDataPath) || !_fileSystemProvider.Exists(assetDataPath))
            {
                modelData = null;
                materials = null;
                return false;
            }

            var package = _assetLoader.LoadAssetPackage(assetDataPath, modelKey.VariantId, variantId);
            (modelData, materials) = _assetLoader.CreateModelData(modelKey, package, (
                    (assetId, source, materialName, customizationData) =>
                    {
                        var materialId = new Eltador.WorldTransfer.AssetMaterialId()
                        {
                            AssetId = assetId,
                            Source = source,
                            Name = materialName,
                            CustomizationData = customizationData
                        };

                        if (_loadedVrayMaterials.TryGetValue(materialId, out var vrayMaterialId))
                        {
                            return (vrayMaterialId, true);
                        }

                        var vrayMeterialId = _loadedVrayMaterialId++;
                        _loadedVrayMaterials.Add(materialId, vrayMeterialId);
                        return (vrayMeterialId, false);
                    }),
                default);
            return true;
        }

        /// <summary>
        /// Non-local sources read from the renderer-data cache unless legacy offline assets are
        /// enabled. Local sources, and every source in legacy mode, go through the asset file
        /// provider for that source.
        /// </summary>
        private string ToAssetRendererDataPath(AssetModelKey key)
        {
            if (key.Source != Cad.Assets.AssetSourceType.Local && !_assetLibrarySourceState.UseLegacyOfflineAssets)
            {
                return _assetRendererDataProvider.GetPathToCachedAssetRendererData(key);
            }

            // The enum cast converts by underlying numeric value between the two AssetSourceType
            // types.
            var provider = _assetComponentResolver.ResolveAssetFileProvider((Eltador.Assets.AssetSourceType)key.Source);
            // The success flag is ignored; the caller treats a null or blank path as a missing
            // asset.
            provider.TryGetFilePath(key.VariantId, out string assetDataPath);
            return assetDataPath;
        }

        /// <summary>
        /// Fills the scene settings from the user settings first, then lets the camera type
        /// override projection, transform, field of view and, for orthographic cameras, depth of
        /// field. For an unrecognised camera, FieldOfView keeps the raw setting value without
        /// radian conversion.
        /// </summary>
        private EltadorVRayConv.SceneSettings ParseSceneSettings(
            ref EltadorSettings.SettingsData settings,
            Camera camera,
            EltadorVRayConv.QualityLevel quality,
            bool useEnvironemntFog,
            bool embedAllTextures)
        {
            // Extract screenshot settings.
            (var outputWidth, var outputHeight) = ParseResolutionSettings(settings);
            // Values set here are defaults that the camera switch below may replace; SunTransform
            // stays the identity until ParseSun or ParseEnvironment sets it.
            var sceneSettings = new EltadorVRayConv.SceneSettings()
            {
                // pass through screen settings
                ForceRawTextures = embedAllTextures,
                NoExposure = _exrOutput,
                AutoExposureON = GetSettingOrDefault<EltadorSettings.Setting.AutoExposure, bool>(settings),
                ExposureBrightness = GetSettingOrDefault<EltadorSettings.Setting.ExposureBrightness, float>(settings),
                LightBrightness = GetSettingOrDefault<EltadorSettings.Setting.LightBrightness, float>(settings),
                SunPower = GetSettingOrDefault<EltadorSettings.Setting.SunPower, float>(settings),

                SunTransform = EltadorVRayConv.ApiTransform.Identity,

                ShadowSharpness = GetSettingOrDefault<EltadorSettings.Setting.ShadowSharpness, float>(settings),
                CloudDensity = GetSettingOrDefault<EltadorSettings.Setting.CloudDensity, float>(settings),
                CloudVariety = GetSettingOrDefault<EltadorSettings.Setting.CloudVariety, float>(settings),
                CloudCirrusAmount = GetSettingOrDefault<EltadorSettings.Setting.CloudCirrusAmount, float>(settings),
                CloudX = GetSettingOrDefault<EltadorSettings.Setting.CloudX, float>(settings),
                CloudY = GetSettingOrDefault<EltadorSettings.Setting.CloudY, float>(settings),
                VignetteIntensity = GetSettingOrDefault<EltadorSettings.Setting.VignetteIntensity, float>(settings),
                ColorTemperature = GetSettingOrDefault<EltadorSettings.Setting.ColorTemperature, float>(settings),
                Saturation = GetSettingOrDefault<EltadorSettings.Setting.Saturation, float>(settings),
                TonemapHighlights = GetSettingOrDefault<EltadorSettings.Setting.TonemapHighlights, float>(settings),
                DofStrength = GetSettingOrDefault<EltadorSettings.Setting.DofStrength, float>(settings),

                OutputWidth = outputWidth,
                OutputHeight = outputHeight,

                ExportRenderElements = GetSettingOrDefault<EltadorSettings.Setting.ExportBackgroundMask, bool>(settings),
                DepthRangeOutput = GetSettingOrDefault<EltadorSettings.Setting.ScreenshotDepthRange, float>(settings),

                FieldOfView = GetSettingOrDefault<EltadorSettings.Setting.FieldOfView, float>(settings),
                CameraProjection = EltadorVRayConv.CameraProjectionMode.Perspective,
                OrthographicWidth = 0,
                VerticalOffset = 0,
                CameraTransform = EltadorVRayConv.ApiTransform.Identity,

                UseEnironmentFog = useEnvironemntFog,
                FogDensity = GetSettingOrDefault<EltadorSettings.Setting.GodraysDensity, float>(settings),
                FogHeight = GetSettingOrDefault<EltadorSettings.Setting.FogHeight, float>(settings),

                // general scene settings
                MetersScale = 1.0f,
                CoordinateSystem = EltadorVRayConv.SceneCoordSys.SceneCoordSysOpenGL,
                PhotometricScale = 0.00209439f,
                SceneUpDir = ToApiVector(_zAxis),

                QualitySettings = quality,
                Progressive = false,

                RenderingStyle = GetSettingOrDefault<EltadorSettings.Setting.RenderingStyle, BasicTypes.RenderingStyle>(settings),
                PolystyrolTransmission = GetSettingOrDefault<EltadorSettings.Setting.PolystyrolTransmission, float>(settings),
                OutlineThinckness = GetSettingOrDefault<EltadorSettings.Setting.OutlineThickness, float>(settings),
            };

            // Only perspective and orthographic cameras change the projection; any other camera
            // keeps the perspective defaults set above.
            switch (camera)
            {
                case PerspectiveCamera pCam:
                    sceneSettings.CameraProjection = EltadorVRayConv.CameraProjectionMode.Perspective;
                    // The field of view setting is converted from degrees to radians here, so 60
                    // becomes about 1.047.
                    sceneSettings.CameraTransform = ToTransformZUP(pCam.Orientation.ToMat3, pCam.Position);
                    sceneSettings.FieldOfView = (float)Calculator.DegreeToRadian(sceneSettings.FieldOfView);
                    // Two-point perspective levels the camera by undoing its X rotation, then
                    // expresses the removed pitch as a vertical lens shift so the framing stays
                    // close to the original.
                    if (pCam.IsTwoPointPerspective)
                    {
                        var angles = pCam.Orientation.EulerAngles;
                        var pitch = glm.Clamp(angles.x, -3.139592653494798, 3.139592653494798); // skip gimbal lock
                        // The rotation uses the negated Euler X angle and is multiplied after the
                        // orientation matrix; the lens shift below uses the clamped pitch.
                        var rotationMatrix = new dmat3(dmat4.RotateX(-angles.x));
                        sceneSettings.CameraTransform = ToTransformZUP(pCam.Orientation.ToMat3 * rotationMatrix, pCam.Position);
                        var invertResFactor = 1.0;
                        if (outputWidth > outputHeight)
                        {
                            // Multiplying by 1.0 forces floating division: 1920 by 1080 gives
                            // about 1.778 rather than 1. Portrait or square outputs keep a factor
                            // of 1.
                            invertResFactor = outputWidth / (outputHeight * 1.0);
                        }
                        // For example, a pitch of 0.3 at 1920 by 1080 gives an offset of about
                        // -0.169; at 1080 by 1920 it gives -0.3.
                        sceneSettings.VerticalOffset = (float)-(pitch / invertResFactor);
                    }

                    break;
                case OrthogonalCamera oCam:
                    sceneSettings.CameraProjection = EltadorVRayConv.CameraProjectionMode.Orthographic;
                    sceneSettings.CameraTransform = ToTransformZUP(oCam.Orientation.ToMat3, oCam.Position);
                    sceneSettings.DofStrength = new EltadorSettings.Setting.DofStrength().DefaultValue; // no dof
                    sceneSettings.FieldOfView = (float)Calculator.DegreeToRadian(new EltadorSettings.Setting.FieldOfView().DefaultValue);
                    // The window components give the view size: x to y is the width and z to w the
                    // height. A window of (-10, 10, -5, 5) gives bounds (20, 10).
                    var viewBounds = new dvec2(oCam.OrthoWindow.y - oCam.OrthoWindow.x, oCam.OrthoWindow.w - oCam.OrthoWindow.z);
                    var resolutionRatio = new dvec2(outputWidth, outputHeight) / new dvec2(viewBounds);
                    // Pixels per unit are compared on both axes, and only a larger horizontal
                    // ratio widens the view. At 1920 by 1080, a 20 by 20 window gives ratios 96
                    // and 54 and an aspect of about 1.778, while a 20 by 10 window gives 96 and
                    // 108 and an aspect of 1.
                    var imageAspectRatio = resolutionRatio.x > resolutionRatio.y ? resolutionRatio.x / resolutionRatio.y : 1;

                    // Half the view width times the aspect, divided by the focus distance: 10
                    // times 1.778 over 100 gives about 0.178.
                    var orthographicWidth = (viewBounds.x / 2) * imageAspectRatio / FocusDistance;
                    sceneSettings.OrthographicWidth = (float)orthographicWidth;

                    break;
                default:
                    //given currently unknown camera, proceed with perspective for exporting the render
                    break;
            }

            return sceneSettings;

        }
        /// <summary>
        /// Resolves the preset and explicit resolution settings into pixel sizes through the
        /// settings converter, then narrows them from uint to int.
        /// </summary>
        private static (int outputWidth, int outputHeight) ParseResolutionSettings(EltadorSettings.SettingsData settings)
        {

            settings.TryGetValue<EltadorSettings.Setting.ScreenshotResolution>(out var resolution);
            settings.TryGetValue<EltadorSettings.Setting.ScreenshotResolutionX>(out var resolutionX);
            settings.TryGetValue<EltadorSettings.Setting.ScreenshotResolutionY>(out var resolutionY);

            (uint outputWidth, uint outputHeight) = Eltador.EltadorSettings.Converter.SettingsResolutionConverter.ConvertResolution(resolution.Value, resolutionX.Value, resolutionY.Value, null);

            return ((int)outputWidth, (int)outputHeight);
        }

        /// <summary>
        /// Emits one scene node per model. The first instance of a definition creates the mesh;
        /// later instances reuse the cached mesh and recompute the material list, because front and
        /// back parent materials can differ between instances. Spaces in the path become
        /// underscores, so "Floor 1" becomes "Floor_1".
        /// </summary>
        private void ConvertExportedGeometry(EltadorVRayConv.Importer importer, Dictionary<ExportId, string> vrayBrdfs, PathedModelDefinition model, dmat4 transform, ExportedGeometry exportedGeometry, string sceneName = null)
        {
            var geometryId = model.Path.ToString().Replace(' ', '_');

            List<ExportId> materials;
            string meshId;
            if (_meshCache.TryGetValue(model.Definition.Id, out meshId))
            {
                // The order of this list decides which sub-material slot each face material index
                // refers to, because GetOrCreateSuitableMaterial numbers slots in list order.
                materials = GatherMaterialsInModel(model, exportedGeometry);
            }
            else
            {
                meshId = geometryId + "_Mesh";
                // The mesh's material indices were assigned in order of first appearance, which is
                // the order the dictionary keys are read back in here.
                materials = CreateVrayMesh(importer, model, exportedGeometry, meshId).Keys.ToList();
            }
            var material = GetOrCreateSuitableMaterial(importer, geometryId, vrayBrdfs, materials);
            // The scene name is the asset display name for assets and null for plain geometry.
            importer.CreateNode($"{geometryId}_Node", meshId, material, ToTransformZUP(transform), sceneName);
        }

        /// <summary>
        /// Merges all visible faces into one mesh. Per-face vertex indices are shifted by the
        /// vertex count before the face, and a material index is recorded per triangle for front
        /// faces and, separately, for back faces. Back-side UVs and materials are appended after
        /// the front ones.
        /// </summary>
        private Dictionary<ExportId, int> CreateVrayMesh(EltadorVRayConv.Importer importer, PathedModelDefinition model, ExportedGeometry exportedGeometry, string meshName)
        {
            var geomMaterials = new Dictionary<ExportId, int>();
            // Four entries per face is only a starting capacity; the lists grow as needed.
            var estimatedCapacity = exportedGeometry.Faces.Length * 4;
            var vertices = new List<EltadorVRayConv.ApiVector>(estimatedCapacity);
            var faces = new List<int>(estimatedCapacity);
            var normals = new List<EltadorVRayConv.ApiVector>(estimatedCapacity);
            var uvs = new List<EltadorVRayConv.ApiVector>(estimatedCapacity);
            var uvsBack = new List<EltadorVRayConv.ApiVector>(estimatedCapacity);
            var facesUVs = new List<int>(estimatedCapacity);
            var faceMaterial = new List<int>(estimatedCapacity);
            var faceBackMaterial = new List<int>(estimatedCapacity);
            foreach (var face in exportedGeometry.Faces)
            {
                if (!face.IsVisible)
                {
                    continue;
                }
                vertices.AddRange(face.Points.Select(ToApiVector).ToList());
                // Computed after the points are added, so it equals the vertex count before this
                // face. If the first face added 4 points and this one adds 3, the shift is 4 and
                // indices 0,1,2 become 4,5,6.
                var shift = vertices.Count - face.Points.Length;
                var faceIndicesShifted = face.TriangleIndices.Select(i => i + shift).ToList();
                faces.AddRange(faceIndicesShifted);

                // Normals are appended without their own index list; FacesNormals below reuses the
                // vertex indices, so normal n is read for vertex n.
                if (face.Normals != null)
                {
                    normals.AddRange(face.Normals.Select(ToApiVector).ToList());
                }

                // UV face indices reuse the shifted vertex indices, which makes a UV position line
                // up with the vertex position of the same face.
                if (face.UvsFront != null)
                {
                    uvs.AddRange(face.UvsFront.Select(ToApiVector).ToList());
                    facesUVs.AddRange(faceIndicesShifted);
                }
                // A back side that defers to its parent takes the model's evaluated back material
                // before the NoMaterial test.
                var materialBack = face.MaterialBack == ExportId.UseParentMaterial ? model.EvaluatedPath.BackMaterial : face.MaterialBack;
                if (face.UvsBack != null)
                {
                    uvsBack.AddRange(face.UvsBack.Select(ToApiVector).ToList());
                }
                else if (materialBack != ExportId.NoMaterial && face.UvsFront != null)
                {
                    uvsBack.AddRange(face.UvsFront.Select(ToApiVector).ToList());
                }
                ResolveFaceMaterials(ref geomMaterials, ref faceMaterial, ref faceBackMaterial, face, model);
            }

            // Back UVs form a second UV block. Its face indices repeat the front UV indices
            // shifted by the front UV count, so with 100 front UVs the indices 0,1,2 become
            // 100,101,102. The back material indices follow the front ones in FacesMtl. AsOrdered
            // keeps the parallel shift in the original sequence.
            if (uvsBack.Count > 0)
            {
                var uvsShift = uvs.Count;
                var uvsBackShifted = facesUVs.AsParallel().AsOrdered().Select(i => i + uvsShift).ToList();
                facesUVs.AddRange(uvsBackShifted);
                uvs.AddRange(uvsBack);
                faceMaterial.AddRange(faceBackMaterial);
            }

            importer.CreateMesh(meshName, new Mesh
            {
                Vertices = vertices.ToArray(),
                Normals = normals.ToArray(),
                UV0 = uvs.ToArray(),
                FacesUVs = facesUVs.ToArray(),
                Faces = faces.ToArray(),
                FacesMtl = faceMaterial.ToArray(),
                FacesNormals = faces.ToArray(),
            });

            // Recorded after creation so later instances of the same definition take the cache
            // branch in ConvertExportedGeometry.
            _meshCache[model.Definition.Id] = meshName;

            // Maps each material to the index stored in FacesMtl, in order of first appearance.
            return geomMaterials;
        }

        /// <summary>
        /// Returns the material name for a node. A cached list returns its earlier result. An empty
        /// list returns null without caching. A single material uses its BRDF directly, and several
        /// materials get a multi-material whose slot ids run from 0 in list order. Every listed
        /// material must be present in vrayBrdfs.
        /// </summary>
        private string GetOrCreateSuitableMaterial(EltadorVRayConv.Importer importer, string geometryId, Dictionary<ExportId, string> vrayBrdfs, List<ExportId> materials)
        {
            string vrayMaterial;
            // When the lookup misses, TryGetValue leaves vrayMaterial null, which is what an empty
            // list returns.
            if (_vrayMaterials.TryGetValue(materials, out vrayMaterial) || materials.Count == 0)
            {
                return vrayMaterial;
            }

            if (materials.Count == 1)
            {
                vrayMaterial = vrayBrdfs[materials[0]];
                _vrayMaterials[materials] = vrayMaterial;
                return vrayMaterial;
            }

            // For materials A, B and C this yields BRDF names for A, B and C with ids 0, 1 and 2,
            // and a count of 3.
            var brdfIDs = new List<string>();
            var IDs = new List<int>();
            int index = 0;
            foreach (var description in materials.Select(entry => vrayBrdfs[entry]))
            {
                brdfIDs.Add(description);
                IDs.Add(index);
                index++;
            }
            // The name comes from the first geometry that needs this list; later geometries with
            // an equal list reuse the same multi-material under that name.
            var multiSubMtlName = geometryId + "_Material";
            importer.CreateMtlMult(multiSubMtlName, IDs.ToArray(), brdfIDs.ToArray(), index);
            vrayMaterial = multiSubMtlName;
            _vrayMaterials[materials] = vrayMaterial;
            return vrayMaterial;
        }

        /// <summary>
        /// Rebuilds the material list of a cached mesh without recreating it. Front materials fill
        /// the first half of an array and back materials the second half, and distinct entries are
        /// returned. For example, face 0 with A and no back, plus face 1 with B and back C, gives
        /// A, B, A, C and then A, B, C.
        /// </summary>
        private static List<ExportId> GatherMaterialsInModel(PathedModelDefinition model, ExportedGeometry exportedGeometry)
        {
            var materialIDs = new ExportId[exportedGeometry.Faces.Length * 2];
            // Each iteration writes only its own two slots, so the parallel loop needs no locking.
            Parallel.ForEach(exportedGeometry.Faces, (face, _, i) =>
            {
                var materialFront = face.MaterialFront == ExportId.UseParentMaterial ? model.EvaluatedPath.FrontMaterial : face.MaterialFront;
                var materialBack = face.MaterialBack == ExportId.UseParentMaterial ? model.EvaluatedPath.BackMaterial : face.MaterialBack;
                var index = (int)i;
                var backIndex = exportedGeometry.Faces.Length + i;
                materialIDs[index] = materialFront;
                // The back slot defaults to the front material, so a face without a back side adds
                // nothing new after Distinct.
                materialIDs[backIndex] = materialFront;
                if (face.UvsBack != null || materialBack != ExportId.NoMaterial)
                {
                    materialIDs[backIndex] = materialBack;
                }
            });
            return materialIDs.Distinct().ToList();
        }

        /// <summary>
        /// Appends one material index per triangle for the front and, when the face has back UVs or
        /// a back material, for the back. Indices are handed out in order of first appearance and
        /// shared by front and back through geomMaterials.
        /// </summary>
        private static void ResolveFaceMaterials(ref Dictionary<ExportId, int> geomMaterials,
            ref List<int> frontfaceMaterialIds, ref List<int> backfaceMaterialIds, ExportedFace face, PathedModelDefinition model)
        {
            void AssignMaterialIds(Dictionary<ExportId, int> geomMaterials, List<int> materialIds, ExportedFace exportedFace, ExportId exportId)
            {
                // A new material takes the current count as its index, so the first three distinct
                // materials get 0, 1 and 2.
                if (!geomMaterials.TryGetValue(exportId, out var index))
                {
                    geomMaterials[exportId] = geomMaterials.Count;
                    index = geomMaterials.Count - 1;
                }

                // One entry per triangle: twelve indices give four entries of the same material
                // index.
                for (var i = 0; i < exportedFace.TriangleIndices.Length / 3; i++)
                {
                    materialIds.Add(index);
                }
            }

            var materialFront = face.MaterialFront == ExportId.UseParentMaterial ? model.EvaluatedPath.FrontMaterial : face.MaterialFront;
            var materialBack = face.MaterialBack == ExportId.UseParentMaterial ? model.EvaluatedPath.BackMaterial : face.MaterialBack;

            AssignMaterialIds(geomMaterials, frontfaceMaterialIds, face, materialFront);

            // This is the same back-side test GatherMaterialsInModel uses, so the cached and
            // uncached paths include back materials for the same faces.
            if (face.UvsBack == null && materialBack == ExportId.NoMaterial) return;

            AssignMaterialIds(geomMaterials, backfaceMaterialIds, face, materialBack);
        }

        /// <summary>
        /// Copies one texture slot's file, brightness, inversion, source channel and UV transform
        /// into the importer's texture type.
        /// </summary>
        private static EltadorVRayConv.Texture ToTexture(TextureSlotParams texture)
        {
            return new EltadorVRayConv.Texture
            {
                Brightness = texture.Brightness,
                Filepath = texture.File,
                IsInverted = texture.IsInverted,
                TextureSlotSourceChannel = texture.Source,
                Transformation = ToApiMatrix(texture.Transformation),
            };
        }
        /// <summary>
        /// Copies the nine elements of the texture transform under the same element names.
        /// </summary>
        private static EltadorVRayConv.ApiMatrix ToApiMatrix(mat3 transform)
        {
            return new EltadorVRayConv.ApiMatrix
            {
                m00 = transform.m00,
                m01 = transform.m01,
                m02 = transform.m02,
                m10 = transform.m10,
                m11 = transform.m11,
                m12 = transform.m12,
                m20 = transform.m20,
                m21 = transform.m21,
                m22 = transform.m22,
            };

        }

        /// <summary>
        /// Maps the converted material's raw fields onto the importer's material. Grass height and
        /// variation are clamped, emission strength is scaled into the emissive alpha, and four
        /// texture slots are filled.
        /// </summary>
        private static EltadorVRayConv.Material ParseMaterial(ExportedMaterial exportedMaterial)
        {
            var material = new Material();
            var input = exportedMaterial.Material;

            // The cast goes through int, so the two material type enums are matched by numeric
            // value.
            material.MaterialType = (EltadorVRayConv.MaterialType)(int)input.materialType;
            material.BumpMapType = input.bumpMapKind;
            material.Opacity = input.opacity;
            material.ImageFade = input.imageFade;
            material.Roughness = input.roughness;
            material.BumpAmount = input.bumpAmount;
            material.Metallic = input.metallic;
            material.Specular = input.specular;
            material.Refraction = input.refraction;
            material.WaveScale = input.waterParams.WaveScale;
            material.GrassDensity = GrassDensity;
            // Clamped to 0.2 to 1.0 and then halved: an input of 1.5 gives 0.5 and an input of 0.1
            // gives 0.1.
            material.GrassHeight = glm.Clamp(input.grassParams.Height, 0.2f, 1.0f) * 0.5f;
            material.GrassHeightVariation = glm.Clamp(input.grassParams.HeightVariation, 0.1f, 0.2f);
            material.DoubleSided = input.doubleSided;
            material.IsSolidGlass = input.isSolidGlass;

            material.AlbedoColor = new EltadorVRayConv.ApiColor
            {
                r = input.diffuseColorR,
                g = input.diffuseColorG,
                b = input.diffuseColorB,
            };

            // A strength of 10 becomes an alpha of 0.55; the other colours leave alpha at its
            // default.
            material.EmissiveColor = new EltadorVRayConv.ApiColor
            {
                r = input.emissiveColorR,
                g = input.emissiveColorG,
                b = input.emissiveColorB,
                a = input.emissiveStrength * 0.055f, //scaling down is there for eltador parity
            };

            material.TintColor = new EltadorVRayConv.ApiColor
            {
                r = input.tintColorR,
                g = input.tintColorG,
                b = input.tintColorB,
            };

            material.WaterColor = new EltadorVRayConv.ApiColor
            {
                r = input.waterParams.WaterColorR,
                g = input.waterParams.WaterColorG,
                b = input.waterParams.WaterColorB,
            };

            // Only the diffuse, bump, mask and roughness slots are filled; any other texture slots
            // keep whatever the new material holds.
            material.Textures[(int)EltadorVRayConv.MaterialTextures.Texture_Diffuse] = ToTexture(exportedMaterial.Texture.DiffuseTexture);
            material.Textures[(int)EltadorVRayConv.MaterialTextures.Texture_Bump] = ToTexture(exportedMaterial.Texture.BumpTexture);
            material.Textures[(int)EltadorVRayConv.MaterialTextures.Texture_Mask] = ToTexture(exportedMaterial.Texture.MaskTexture);
            material.Textures[(int)EltadorVRayConv.MaterialTextures.Texture_Roughness] = ToTexture(exportedMaterial.Texture.RoughnessTexture);

            return material;
        }

        /// <summary>
        /// Turns each supported light type into the matching importer light, named after the model
        /// path with spaces replaced by underscores. An unrecognised light type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AddLight(EltadorVRayConv.Importer importer, PathedModelDefinition model, ExportedLight light, EltadorVRayConv.ApiColor color, dmat4 transformation)
        {
            var geometryId = model.Path.ToString().Replace(' ', '_');
            switch (light)
            {
                case ExportedComplexLight complexLight:
                    {
                        // Complex lights carry their distribution, shape, beam angle and two shape
                        // parameters, plus an optional IES profile written to disk first.
                        var intermediate = new EltadorVRayConv.LightComplex
                        {
                            Intensity = (float)light.Intensity,
                            Color = color,
                            Distribution = complexLight.LightDistribution,
                            Shape = complexLight.LightShape,
                            BeamAngle = complexLight.BeamAngle,
                            ShapeParam1 = complexLight.ShapeParam1,
                            ShapeParam2 = complexLight.ShapeParam2,
                            IESFile = ExtractAndSaveIESFile(complexLight.IesFileContent),
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightComplex(geometryId, intermediate);
                        break;
                    }
                case ExportedIesLight iesLight:
                    {
                        var intermediate = new EltadorVRayConv.LightIES
                        {
                            Intensity = (float)light.Intensity,
                            Color = color,
                            IESFile = ExtractAndSaveIESFile(iesLight.IesFileContent),
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightIES(geometryId, intermediate);
                        break;
                    }
                case ExportedLinearLight linearLight:
                    {
                        var intermediate = new EltadorVRayConv.LightLinear
                        {
                            Length = (float)linearLight.Length,
                            Intensity = (float)light.Intensity,
                            Color = color,
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightLinear(geometryId, intermediate);
                        break;
                    }
                case ExportedPointLight pointLight:
                    {
                        var intermediate = new EltadorVRayConv.LightPoint
                        {
                            Radius = (float)pointLight.LightSourceRadius,
                            Intensity = (float)light.Intensity,
                            Color = color,
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightPoint(geometryId, intermediate);
                        break;
                    }
                // A disk light uses its radius as USize and leaves VSize unset, with IsDisc
                // telling the importer to treat it as a disc.
                case ExportedDiskLight diskLight:
                    {
                        var intermediate = new EltadorVRayConv.LightRectangle
                        {
                            Intensity = (float)light.Intensity,
                            Color = color,
                            Transform = ToTransformZUP(transformation),
                            IsDisc = true,
                            USize = (float)diskLight.LightSourceRadius,
                        };
                        importer.ImportLightRect(geometryId, intermediate);
                        break;
                    }
                // A rectangular light uses its length as USize and its width as VSize.
                case ExportedRectangularLight rectangularLight:
                    {
                        var intermediate = new EltadorVRayConv.LightRectangle
                        {
                            Intensity = (float)light.Intensity,
                            Color = color,
                            IsDisc = false,
                            USize = (float)rectangularLight.Length,
                            VSize = (float)rectangularLight.Width,
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightRect(geometryId, intermediate);
                        break;
                    }
                case ExportedSpotLight spotLight:
                    {
                        var intermediate = new EltadorVRayConv.LightSpot
                        {
                            Intensity = (float)spotLight.Intensity,
                            ConeAngle = (float)spotLight.BeamAngle,
                            Color = color,
                            Transform = ToTransformZUP(transformation),
                        };
                        importer.ImportLightSpot(geometryId, intermediate);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(light));
            }
        }

        /// <summary>
        /// Writes IES profile bytes to a temp file named after their SHA-256 hash and returns its
        /// path. Missing or empty data returns an empty string instead.
        /// </summary>
        private string ExtractAndSaveIESFile(byte[] iesProfileData)
        {
            if ((iesProfileData == null) || (iesProfileData.Length == 0))
            {
                return "";
            }

            var hash = Hasher.ComputeHash(iesProfileData);
            // Upper-case hex of the 32-byte hash gives a 64-character file name, so identical
            // profiles map to one file, which is rewritten with the same bytes.
            var fileName = string.Join(string.Empty, hash.Select(x => x.ToString("X2")));

            var assetFolder = Path.Combine(TempPath.GetTempPath(), "Eltador", "IesLights");
            // The folder is created on every call, which also covers it being removed between
            // exports.
            _fileSystemProvider.CreateDirectory(assetFolder);

            var filePath = Path.Combine(assetFolder, $"{fileName}.ies");
            _fileSystemProvider.WriteAllBytes(filePath, iesProfileData);

            return filePath;
        }

        /// <summary>
        /// Sets the horizon from one of three sources, in this order: a horizon texture whose id
        /// matches the HorizonSource setting, a skybox when the source is "[Skybox]" and a skybox
        /// file is set, or no horizon. White background and rotation are copied in every case.
        /// </summary>
        private void ParseEnvironment(ref EltadorVRayConv.SceneSettings sceneSettings, ref EltadorVRayConv.SceneFiles sceneFiles, EltadorSettings.SettingsData settings)
        {
            // skybox / horizon settings
            var horizonRotation = GetSettingOrDefault<EltadorSettings.Setting.HorizonRotation, float>(settings);
            sceneSettings.HorizonRotation = horizonRotation;

            var whiteBackground = GetSettingOrDefault<EltadorSettings.Setting.WhiteBackground, bool>(settings);
            var horizonSource = GetSettingOrDefault<EltadorSettings.Setting.HorizonSource, string>(settings);
            var useSkybox = horizonSource == "[Skybox]";
            // Stays 1 unless the skybox branch computes a normalization.
            sceneSettings.BrightnessNormalization = 1.0f;


            // Its important to pull setting values again to make sure we get the latest.
            var resolved = FindHorizonTexture(settings);
            var skyboxPath = GetSettingOrDefault<EltadorSettings.Setting.SkyboxFile, string>(settings);
            // A matching horizon texture wins even when the source also selects the skybox.
            if (resolved != null)
            {
                sceneSettings.HorizonSource = EltadorVRayConv.HorizonSource.Horizon_File;
                sceneFiles.HorizonFile = resolved;
            }
            else if (useSkybox && !string.IsNullOrEmpty(skyboxPath))
            {
                // Starts as a horizontal cross. When no utilities API is available the result is
                // null, which is not OK, so the error is logged and the skybox is still used.
                EltadorAPI.SkyboxParams skyboxParams = new EltadorAPI.SkyboxParams { cubemapType = EltadorAPI.CubemapType.CROSS_HORIZONTAL };

                using (var scope = _eltador.BeginApiScope())
                {
                    scope.TryGetUtilitiesApi(out var utilitiesApi);
                    var result = utilitiesApi?.ExtractSkyboxParameters(skyboxPath, out skyboxParams);
                    if (result != EltadorResult.OK)
                    {
                        _logger.LogError("Invalid skybox: " + result);
                    }
                }

                sceneSettings.HorizonSource = EltadorVRayConv.HorizonSource.Horizon_Skybox;
                sceneFiles.HorizonFile = skyboxPath;

                // Horizontal crosses, UNKNOWN and any unlisted type all become a cubemap; only
                // vertical crosses and long-lat images choose another type.
                switch (skyboxParams.cubemapType)
                {
                    case EltadorAPI.CubemapType.CROSS_HORIZONTAL: // single face (cube image/background type)
                        sceneSettings.SkyboxType = EltadorVRayConv.SkyboxType.SkyBox_Cubemap;
                        break;
                    case EltadorAPI.CubemapType.CROSS_VERTICAL: // vertical cross image format ((white image mask))
                        sceneSettings.SkyboxType = EltadorVRayConv.SkyboxType.SkyBox_Dome; // VRmap
                        break;
                    case EltadorAPI.CubemapType.LONGLAT: // HDRI format
                        sceneSettings.SkyboxType = EltadorVRayConv.SkyboxType.SkyBox_Spherical;
                        break;
                    case EltadorAPI.CubemapType.UNKNOWN:
                        sceneSettings.SkyboxType = EltadorVRayConv.SkyboxType.SkyBox_Cubemap;
                        break;
                    default:
                        sceneSettings.SkyboxType = EltadorVRayConv.SkyboxType.SkyBox_Cubemap;
                        break;
                }

                sceneSettings.BrightnessNormalization = HandleBrightnessNormalization(settings, skyboxParams);

                // The sun direction stored with the skybox overrides the SunTransform that
                // ParseSun set, because ParseSun runs earlier in the import.
                var useSunSpot = GetSettingOrDefault<EltadorSettings.Setting.SkyboxUseSunSpot, bool>(settings);
                if (useSunSpot)
                {
                    var optionalMoonLocationSettings = Eltador.EltadorViews.SunSettingsConverter
                        .ConvertToAzimuthAndAltitude((dvec3)new vec3(skyboxParams.sunDirX, skyboxParams.sunDirY, skyboxParams.sunDirZ), 0);
                    var rotation = _sunPositionCalculator.SunRotationFromAzimuthAltitude(optionalMoonLocationSettings.Azimuth, optionalMoonLocationSettings.Altitude);
                    sceneSettings.SunTransform = ToApiTransform(rotation, dvec3.Zero);
                }
            }
            else
            {
                sceneSettings.HorizonSource = EltadorVRayConv.HorizonSource.Horizon_None;
            }

            sceneSettings.HorizonWhiteBackground = whiteBackground;
        }

        /// <summary>
        /// Returns the relative horizon folder joined with the file name of the first available
        /// texture whose id equals the HorizonSource setting, or null when none matches.
        /// </summary>
        private string FindHorizonTexture(EltadorSettings.SettingsData settings)
        {
            var horizonSource = GetSettingOrDefault<EltadorSettings.Setting.HorizonSource, string>(settings);

            return _horizonTexturesProvider.GetAvailableTextures()
                .Where(t => t.Id == horizonSource)
                .Select(t => Path.Combine(_horizonTexturesProvider.RelativePath, Path.GetFileName(t.FileName)))
                .FirstOrDefault();
        }

        /// <summary>
        /// Without a sun spot the result is 1 times the conversion factor, 0.00306. With a sun
        /// spot, a nonzero setting S sets the target to S over 30.6, otherwise the target is the
        /// skybox average. For example, S of 61.2 with an average of 0.5 gives a target of 2, a
        /// ratio of 4 and a result of 0.01224. An average of 0 gives a ratio of 1.
        /// </summary>
        private static float HandleBrightnessNormalization(EltadorSettings.SettingsData settings, EltadorAPI.SkyboxParams skyboxParams)
        {
            var brightnessNormalization = 1.0f;

            var useSunSpot = GetSettingOrDefault<EltadorSettings.Setting.SkyboxUseSunSpot, bool>(settings);
            if (useSunSpot)
            {
                var skyboxNormalizeBrightness = GetSettingOrDefault<EltadorSettings.Setting.SkyboxNormalizeBrightness, float>(settings);
                var normalizeBrightness = skyboxNormalizeBrightness != 0 ? skyboxNormalizeBrightness / HdrCompression : skyboxParams.averageBrightness;
                brightnessNormalization = skyboxParams.averageBrightness == 0 ? 1.0f : normalizeBrightness / skyboxParams.averageBrightness;
            }
            return brightnessNormalization * HdrBrightnessConversionFactor;
        }

        /// <summary>
        /// One SHA-256 instance is shared by every exporter for naming IES files.
        /// </summary>
        private static readonly SHA256 Hasher = SHA256.Create();


        /// <summary>
        /// Sets only the sun rotation. An explicit position uses its azimuth and altitude. A place
        /// and time is converted to a sun vector and then to azimuth and altitude. A null position
        /// asks the running Eltador instance for its current sun. Any other type throws.
        /// </summary>
        private void ParseSun(ref EltadorVRayConv.SceneSettings sceneSettings, SunPosition sunPosition)
        {
            switch (sunPosition)
            {
                case Cad.Views.ExplicitSunPosition explicitSunPosition:
                    {
                        var rotation = _sunPositionCalculator.SunRotationFromAzimuthAltitude(explicitSunPosition.Azimuth, explicitSunPosition.Altitude);
                        sceneSettings.SunTransform = ToApiTransform(rotation, dvec3.Zero);
                        _logger.LogInformation($"Parsed explicit sun position.");
                        break;
                    }
                case PlaceAndTimeSunPosition placeAndTimeSunPosition:
                    {
                        var geoLocation = placeAndTimeSunPosition.GeoLocation;
                        var dateTime = placeAndTimeSunPosition.LocalTime;

                        // Longitude and latitude are converted from radians to degrees for the
                        // calculator; the UTC offset and the time of day are passed in hours.
                        dvec3 sunVec = _sunPositionCalculator.CalculateSunVec(dateTime.Offset.TotalHours, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.TimeOfDay.TotalHours, Calculator.RadianToDegree(geoLocation.Longitude), Calculator.RadianToDegree(geoLocation.Latitude), geoLocation.NorthAngle);
                        var azimuthAltitude = Eltador.EltadorViews.SunSettingsConverter
                            .ConvertToAzimuthAndAltitude(sunVec, geoLocation.NorthAngle);
                        var rotation = _sunPositionCalculator.SunRotationFromAzimuthAltitude(azimuthAltitude.Azimuth, azimuthAltitude.Altitude);
                        sceneSettings.SunTransform = ToApiTransform(rotation, dvec3.Zero);
                        _logger.LogInformation($"Parsed sun position for location {geoLocation} at {dateTime}.");
                        break;
                    }
                case null:
                    {
                        using (var scope = _eltador.BeginApiScope())
                        {

                            // If the API is missing or GetDate fails, SunTransform keeps the
                            // identity from ParseSceneSettings, yet the same log line is written.
                            if (scope.TryGetSunAndLocationApi(out var sunAndLocationApi) && sunAndLocationApi.GetDate(out EltadorAPI.TimeData date) == EltadorResult.OK)
                            {
                                var azimuthAltitude = Eltador.EltadorViews.SunSettingsConverter
                                .ConvertToAzimuthAndAltitude(new dvec3(date.sunX, date.sunY, date.sunZ), 0);
                                var rotation = _sunPositionCalculator.SunRotationFromAzimuthAltitude(azimuthAltitude.Azimuth, azimuthAltitude.Altitude);
                                sceneSettings.SunTransform = ToApiTransform(rotation, dvec3.Zero);
                            }
                        }
                        
                        _logger.LogInformation($"No sun position given, using Eltador sun position.");
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(sunPosition));
            }
        }

        /// <summary>
        /// Casts to ExplicitColor, so any other kind of ColorSource throws InvalidCastException.
        /// Components are narrowed to float and alpha keeps its default.
        /// </summary>
        private static EltadorVRayConv.ApiColor ToApiColor(ColorSource colorSource)
        {
            var rgb = ((ExplicitColor)colorSource).Color;

            return new EltadorVRayConv.ApiColor
            {
                r = (float)rgb.r,
                g = (float)rgb.g,
                b = (float)rgb.b,
            };
        }

        /// <summary>
        /// Splits a 4x4 transform into its upper 3x3 part and its translation column.
        /// </summary>
        private EltadorVRayConv.ApiTransform ToTransformZUP(dmat4 transform) => ToTransformZUP(new dmat3(transform), transform.Column3.xyz);

        /// <summary>
        /// Left-multiplies both rotation and offset by the axis flip, so a Z-up point (1,2,3)
        /// becomes (1,-3,2).
        /// </summary>
        private EltadorVRayConv.ApiTransform ToTransformZUP(dmat3 matrix, dvec3 offset)
        {
            // Swaps the y and z axis to get a z-Up to y-Up but in z axis only changes one component backwards -> axisFlip.m22  = -1;
            return ToApiTransform(AxisFlip3X3 * matrix, AxisFlip3X3 * offset);
        }

        private EltadorVRayConv.ApiTransform ToApiTransform(dmat4 transform) => ToApiTransform(new dmat3(transform), transform.Column3.xyz);

        /// <summary>
        /// Narrows to float and writes column k of the matrix into mk0 to mk2, so the first index
        /// of the importer's matrix names a column.
        /// </summary>
        private EltadorVRayConv.ApiTransform ToApiTransform(dmat3 matrix, dvec3 offset)
        {
            var floatMat = matrix.ToFloatMat3();

            return new EltadorVRayConv.ApiTransform
            {
                Matrix = new EltadorVRayConv.ApiMatrix
                {
                    m00 = floatMat.Column0.x,
                    m01 = floatMat.Column0.y,
                    m02 = floatMat.Column0.z,
                    m10 = floatMat.Column1.x,
                    m11 = floatMat.Column1.y,
                    m12 = floatMat.Column1.z,
                    m20 = floatMat.Column2.x,
                    m21 = floatMat.Column2.y,
                    m22 = floatMat.Column2.z,
                },
                Offset = ToApiVector(offset),
            };
        }

        private static EltadorVRayConv.ApiVector ToApiVector(vec3 vec)
        {
            return new EltadorVRayConv.ApiVector(vec.x, vec.y, vec.z);
        }

        /// <summary>
        /// UVs become vectors with z set to 0.
        /// </summary>
        private static EltadorVRayConv.ApiVector ToApiVector(vec2 vec)
        {
            return new EltadorVRayConv.ApiVector(vec.x, vec.y, 0f);
        }

        private static EltadorVRayConv.ApiVector ToApiVector(dvec3 vec)
        {
            return new EltadorVRayConv.ApiVector((float)vec.x, (float)vec.y, (float)vec.z);
        }

        /// <summary>
        /// Every call returns a new name, such as "/MATERIALS/Wood_" followed by a GUID and a
        /// slash, so importing the same material twice creates two separately named entries.
        /// </summary>
        private static string GenerateUniqueVrayMaterialName(string originalName)
        {
            return $"/MATERIALS/{originalName}_{Guid.NewGuid()}/";
        }

        /// <summary>
        /// GlmSharp reads these vectors as columns, so the matrix maps (x,y,z) to (x,-z,y); only
        /// its 3x3 part is used, through AxisFlip3X3.
        /// </summary>
        private static readonly dmat4 AxisFlip4X4 = new dmat4(new dvec4(1, 0, 0, 0), new dvec4(0, 0, 1, 0), new dvec4(0, -1, 0, 0), new dvec4(0, 0, 0, 1));
        private static readonly dmat3 AxisFlip3X3 = new dmat3(AxisFlip4X4);

        /// <summary>
        /// Wraps an asset's integer material id so it can be placed in an ExportId. Equality and
        /// hash depend only on that integer, so ids built in ConvertAsset and ConvertModelData from
        /// the same number match as dictionary keys.
        /// </summary>
        private readonly struct SimpleAssetMaterialId : IEquatable<SimpleAssetMaterialId>
        {
            private readonly int _materialId;

            public SimpleAssetMaterialId(int materialId)
            {
                _materialId = materialId;
            }

            public bool Equals(SimpleAssetMaterialId other)
            {
                return _materialId == other._materialId;
            }

            public override bool Equals(object obj)
            {
                return obj is SimpleAssetMaterialId other && Equals(other);
            }

            public override int GetHashCode()
            {
                return _materialId;
            }
        }
    }
}
