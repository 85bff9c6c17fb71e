/*
 * Converts a SketchUp model into a tree of exported definitions and instances, measured in meters
 * with Y up. ParseCompleteGeometry parses the top-level entities, and ParseInstances walks their
 * component instances, groups and images. Each of these resolves its definition through
 * GetOrParse, which caches results in the shared IComponentDefinitions by export id.
 * ParseDefinition picks the content for a definition, and its geometry branch recurses back into
 * ParseInstances. Edit transforms from the cache are added to instance transforms and removed from
 * child content, so world positions are kept. External documents are parsed by a second parser
 * that has no file system provider, so that parser never opens further external documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.NativeImpl;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupGeometryParser
    {
        /// <summary>
        /// The GlmSharp constructor takes columns, so a point (x, y, z) maps to (x, z, -y).
        /// SketchUp's up axis (0,0,1) becomes (0,1,0), and (0,1,0) becomes (0,0,-1).
        /// </summary>
        public static dmat3 WorldRotation { get; } = new dmat3( dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY );

        /// <summary>
        /// Rotates into Y-up, then scales inches to meters (1 inch = 0.0254 m). The scale is
        /// uniform, so the order of the two steps does not change the result.
        /// </summary>
        public static dmat4 WorldTransformation { get; } = dmat4.Scale( LengthUnitConverter.InchToMeter( 1.0 ) ) * new dmat4( WorldRotation );

        /// <summary>
        /// Undoes WorldTransformation: the columns map (a, b, c) to (a, -c, b), which reverses the
        /// rotation, and the scale turns meters back into inches.
        /// </summary>
        public static dmat4 WorldTransformationInverse { get; } = dmat4.Scale( LengthUnitConverter.MeterToInch( 1.0 ) ) * new dmat4( dvec4.UnitX, dvec4.UnitZ, -dvec4.UnitY, dvec4.UnitW );

        /// <summary>
        /// Supplies the edit transform of a definition or entity collection. It is applied to
        /// instance transforms and removed again, as an inverse, from the geometry and children
        /// beneath them.
        /// </summary>
        private readonly IEditTransformCache _editTransformCache;
        private readonly SerializedLightAttributesSerializer _lightAttributesSerializer;
        private readonly SerializedSoundAttributesSerializer _soundAttributesSerializer;
        private readonly SerializedExternalDocumentAttributesSerializer _externalDocumentAttributesSerializer;
        private readonly AssetAttributeSerializer _assetAttributeSerializer;
        private readonly ISketchupExportIdGenerator _exportIdGenerator;
        /// <summary>
        /// When null, ParseExternalDocument returns at once, which turns off external document
        /// loading. The nested parser built there is given null for exactly this purpose.
        /// </summary>
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ISketchupMaterialParser _materialParser;
        private readonly IEltadorAssetManager _assetManager;
        /// <summary>
        /// Read only in ParseExternalDocument, after the file system check. The nested parser
        /// therefore never uses its null loader.
        /// </summary>
        private readonly ISketchupNativeModelLoader _nativeModelLoader;
        private readonly ParametricOptionsSerializer _parametricOptionsSerializer;
        private readonly ILogger _logger;

        public SketchupGeometryParser(
            IEditTransformCache editTransformCache,
            SerializedLightAttributesSerializer lightAttributesSerializer,
            SerializedSoundAttributesSerializer soundAttributesSerializer,
            SerializedExternalDocumentAttributesSerializer externalDocumentAttributesSerializer,
            AssetAttributeSerializer assetAttributeSerializer,
            ISketchupExportIdGenerator exportIdGenerator,
            IFileSystemProvider fileSystemProvider,
            ISketchupMaterialParser materialParser,
            IEltadorAssetManager assetManager,
            ISketchupNativeModelLoader nativeModelLoader,
            ParametricOptionsSerializer parametricOptionsSerializer,
            ILogger logger )
        {
            _editTransformCache = editTransformCache;
            _lightAttributesSerializer = lightAttributesSerializer;
            _soundAttributesSerializer = soundAttributesSerializer;
            _externalDocumentAttributesSerializer = externalDocumentAttributesSerializer;
            _assetAttributeSerializer = assetAttributeSerializer;
            _exportIdGenerator = exportIdGenerator;
            _fileSystemProvider = fileSystemProvider;
            _materialParser = materialParser;
            _assetManager = assetManager;
            _nativeModelLoader = nativeModelLoader;
            _parametricOptionsSerializer = parametricOptionsSerializer;
            _logger = logger;
        }

        /// <summary>
        /// Builds the root instance: the top-level definition with faces and child instances, plus
        /// an optional container for the skattered proxies. Progress counts DefinitionAdded events
        /// against the model's definition count. The token is tested explicitly here only inside
        /// that handler, so with no progress callback this class does not check it itself.
        /// </summary>
        public ExportedModelInstance ParseCompleteGeometry(
            IModel model,
            Action<Tuple<int, int>> progress = null,
            bool addSkatterInstances = true,
            System.Threading.CancellationToken cancellationToken = default )
        {
            var componentDefinitions = new SimpleComponentDefinitions();

            int numComponents = model.Definitions().Length;
            int finished = 0;

            if ( progress != null )
            {
                // The closure increments the captured counter, so the first event reports (1, n),
                // the next (2, n), and so on.
                componentDefinitions.DefinitionAdded += ( sender, args ) =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    progress( new Tuple<int, int>( ++finished, numComponents ) );
                };
            }

            var topLevelDefinition = ParseTopLevelEntities(
                ExportId.SpecialRootDefinition,
                componentDefinitions,
                model.Entities,
                cancellationToken );

            // The proxies are parsed even when addSkatterInstances is false. Their definitions
            // still land in componentDefinitions; only the container instance is left out.
            var skatteredInstances = ParseSkatteredProxies(model, componentDefinitions, cancellationToken);
            if (addSkatterInstances)
            {
                var skatterInstanceHolder = CreateGlobalSkatterInstance(skatteredInstances);
                // The definition is a record, so a copy is made with the container appended after
                // the existing children.
                topLevelDefinition = topLevelDefinition with { SubInstances = topLevelDefinition.SubInstances.Concat(new[] { skatterInstanceHolder }).ToArray() };
            }

            // The root alone carries WorldTransformation, so every nested transform stays in
            // SketchUp inches and Z-up, and the conversion applies once to the whole tree.
            return new ExportedModelInstance
            {
                Id = ExportId.SpecialRootInstance,
                Definition = topLevelDefinition,
                Transformation = WorldTransformation,
                IsLayerVisible = true,
                IsVisible = true
            };
        }

        /// <summary>
        /// Emits one instance for each skattered transform in the model. Ids pair the parsed
        /// definition's export id with a per-definition counter; for example, three transforms for
        /// definition D give indices 0, 1 and 2, and the count restarts at 0 for the next
        /// definition.
        /// </summary>
        public ExportedModelInstance[] ParseSkatteredProxies(IModel model, IComponentDefinitions componentDefinitions, System.Threading.CancellationToken cancellationToken)
        {
            Dictionary<IComponentDefinition, dmat4[]> skatteredInstances = model.GetSkatteredInstances();
            var skatteredInstanceHolders = new List<ExportedModelInstance>();

            foreach (var pair in skatteredInstances)
            {
                // Parses and caches each skattered definition once, however many transforms it
                // has.
                var definition = GetOrParse(componentDefinitions, pair.Key, cancellationToken);
                
                int i = 0;
                foreach(dmat4 transformation in pair.Value )
                {
                    skatteredInstanceHolders.Add( new ExportedModelInstance
                    {
                        Definition = definition,
                        Id = new ExportId( new SkatteredInstanceId( definition.Id, i++ ) ),
                        Transformation = GetAdjustedTransformationForAssets( definition.Content, transformation ),
                        IsLayerVisible = true,
                        IsVisible = true
                    } );
                }
            }

            return skatteredInstanceHolders.ToArray();
        }

        /// <summary>
        /// Same as the other overload, but for one definition only. Here the id base wraps the
        /// entity id directly in ExportId instead of taking the parsed definition's Id.
        /// </summary>
        public ExportedModelInstance[] ParseSkatteredProxies( IModel model, IComponentDefinitions componentDefinitions, IComponentDefinition definition, System.Threading.CancellationToken cancellationToken )
        {
            var skatteredInstanceHolders = new List<ExportedModelInstance>();

            dmat4[] skatteredInstances = model.GetSkatteredInstances( definition );
            var skatterDefinition = GetOrParse( componentDefinitions, definition, cancellationToken );
            var definitionExportId = new ExportId( definition.Id );
            int i = 0;
            foreach( dmat4 transformation in skatteredInstances )
            {
                skatteredInstanceHolders.Add( new ExportedModelInstance
                {
                    Definition = skatterDefinition,
                    Id = new ExportId( new SkatteredInstanceId( definitionExportId, i++ ) ),
                    Transformation = GetAdjustedTransformationForAssets( skatterDefinition.Content, transformation ),
                    IsLayerVisible = true,
                    IsVisible = true
                } );
            }

            return skatteredInstanceHolders.ToArray();
        }

        /// <summary>
        /// Wraps all proxies in one readonly SKATTER instance under the root. Its identity
        /// transform leaves each proxy's own transform relative to the root, and its definition has
        /// child instances but no content.
        /// </summary>
        private ExportedModelInstance CreateGlobalSkatterInstance(ExportedModelInstance[] skatteredInstances)
        {
            var rootSkatterDefinition = new ExportedModelDefinition
            {
                SubInstances = skatteredInstances,
                Id = ExportId.SpecialSkatterContainer
            };
            return new ExportedModelInstance
            {
                Definition = rootSkatterDefinition,
                Id = ExportId.SpecialSkatterContainer,
                IsLayerVisible = true,
                IsVisible = true,
                Transformation = dmat4.Identity,
                IsReadonly = true,
                FamilyClass = FamilyClass.SKATTER
            };
        }

        /// <summary>
        /// Triangulates the face and exports front and back UVs and materials separately, since
        /// each side may carry a different material. Layer id and layer visibility come from the
        /// effective layer, so a nested face on layer zero gets no layer and counts as
        /// layer-visible.
        /// </summary>
        public ExportedFace ParseFace( IFace face )
        {
            var effectiveLayer = GetEffectiveLayer( face );

            var mesh = face.Mesh( PolygonMeshFlags.PointsAndNormals | PolygonMeshFlags.TriangleIndices | PolygonMeshFlags.TriangleIndices );

            return new ExportedFace
            {
                Id = _exportIdGenerator.Export( face.Id ),
                Points = mesh.GetPoints(),
                Normals = mesh.GetNormals(),
                TriangleIndices = mesh.GetPolygons(),
                UvsFront = ConvertUVs( mesh.GetUvs( true ), face.Material ),
                UvsBack = ConvertUVs( mesh.GetUvs( false ), face.BackMaterial ),
                MaterialFront = _exportIdGenerator.Export( face.Material ),
                MaterialBack = _exportIdGenerator.Export( face.BackMaterial ),
                Layer = _exportIdGenerator.Export( effectiveLayer?.Id ),
                IsLayerVisible = CalculateVisibility( effectiveLayer ),
                IsVisible = face.IsVisible
            };
        }

        /// <summary>
        /// A null layer counts as visible; otherwise the layer and every folder above it must be
        /// visible. For example, a visible layer inside a hidden folder gives false.
        /// </summary>
        public bool CalculateVisibility( ILayer layer )
        {
            if ( layer is null )
                return true;

            return layer.IsVisible && CalculateVisibility( layer.Folder );
        }

        /// <summary>
        /// Walks up the parent folders and stops at the first hidden one, or at the top, where the
        /// folder is null.
        /// </summary>
        private bool CalculateVisibility( ILayerFolder folder )
        {
            for ( ; folder != null; folder = folder.Folder )
            {
                if ( !folder.IsVisible )
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Content is chosen by precedence: an external document, then a light, sound or asset
        /// attribute, and only then plain geometry. The first match wins, and only the geometry
        /// branch exports child instances.
        /// </summary>
        private ExportedModelDefinition ParseDefinition( ExportId id, IComponentDefinitions componentDefinitions, IComponentDefinition definition, System.Threading.CancellationToken cancellationToken )
        {
            var externalDocumentDefinition = ParseExternalDocument( definition, cancellationToken );
            if ( externalDocumentDefinition != null )
            {
                return externalDocumentDefinition;
            }

            var light = _lightAttributesSerializer.ReadFrom( definition );
            if ( light != null )
            {
                return new ExportedModelDefinition
                {
                    Id = id,
                    Content = light.ConvertToExportedLight()
                };
            }

            var sound = _soundAttributesSerializer.ReadFrom( definition );
            if ( sound != null )
            {
                return new ExportedModelDefinition
                {
                    Id = id,
                    Content = sound.ConvertToExportedSound()
                };
            }

            var assetAttributes = _assetAttributeSerializer.ReadFrom( definition );
            if ( assetAttributes.HasValue )
            {
                var (assetId, assetSourceType) = assetAttributes.Value;
                return new ExportedModelDefinition
                {
                    Id = id,
                    Content = new ExportedAsset
                    {
                        Id = assetId,
                        Source = assetSourceType
                    }
                };
            }

            // The definition's behavior is passed along so its billboard settings carry into the
            // geometry; top-level entities have none.
            var exportedGeometry = ParseGeometry( definition.Entities, definition.Behavior );
            // Recurses into nested instances. These reach GetOrParse with the same
            // componentDefinitions, so shared definitions are reused.
            var subInstances = ParseInstances( componentDefinitions, definition.Entities, cancellationToken );

            return new ExportedModelDefinition
            {
                Id = id,
                Content = exportedGeometry,
                SubInstances = subInstances
            };
        }

        /// <summary>
        /// Exports only the faces that sit directly in this collection; nested faces come in
        /// through child instances instead.
        /// </summary>
        private ExportedGeometry ParseGeometry( IEntities entities, IBehavior behaviour = null )
        {
            var faces = entities.ToArray()
                .OfType<IFace>()
                .Select( ParseFace )
                .ToArray();

            // The parent's edit transform E is added to the instance transform (T·E), so faces are
            // stored as E⁻¹·p to cancel it. World position T·E·E⁻¹·p equals T·p. The identity
            // check skips copying every face when nothing is being edited.
            var editTransformInverse = _editTransformCache.GetEditTransform( entities.Parent ).Inverse;
            if ( editTransformInverse != dmat4.Identity )
            {
                faces = Array.ConvertAll(
                    faces, face => GeometryHelperFunctions.CreateTransformed( face, editTransformInverse ) );
            }

            // Without a behavior, as for top-level entities, faces never billboard.
            BillboardConfiguration configuration = BillboardConfiguration.NoBillboard;
            if ( behaviour != null )
            {
                configuration = GetBillboardConfiguration( behaviour );
            }

            return new ExportedGeometry
            {
                Faces = faces,
                BillboardConfiguration = configuration
            };
        }

        /// <summary>
        /// A null input gives null, so a face side without UVs stays without them. For example,
        /// with a 512×256 texture, uv (0.5, 0.25) becomes (256, 64), in texel units.
        /// </summary>
        private vec2[] ConvertUVs( vec2[] uvs, IMaterial material )
        {
            if ( uvs is null )
                return null;

            // Textured material -> scale uv with texture size
            if ( material != null && material.Texture != null )
            {
                double texWidth = material.Texture.Width;
                double texHeight = material.Texture.Height;
                return Array.ConvertAll( uvs, uv => new vec2(
                    (float)( uv.x * texWidth ),
                    (float)( uv.y * texHeight ) ) );
            }

            // Non-textured material -> convert inch values to meter
            return Array.ConvertAll(
                uvs, uv => (vec2)new dvec2(
                    LengthUnitConverter.InchToMeter( uv.x ),
                    LengthUnitConverter.InchToMeter( uv.y ) ) );
        }

        /// <summary>
        /// Like the geometry branch of ParseDefinition, but for the model's own entities, which
        /// have no component definition or behavior.
        /// </summary>
        private ExportedModelDefinition ParseTopLevelEntities( ExportId id, IComponentDefinitions componentDefinitions, IEntities entities, System.Threading.CancellationToken cancellationToken )
        {
            var exportedGeometry = ParseGeometry(entities);
            var instances = ParseInstances(componentDefinitions, entities, cancellationToken);

            return new ExportedModelDefinition
            {
                Id = id,
                Content = exportedGeometry,
                SubInstances = instances
            };
        }

        /// <summary>
        /// Exports children in a fixed order: component instances, then groups, then images. Every
        /// result is left-multiplied by the inverse of the parent's edit transform, matching what
        /// ParseGeometry does to faces.
        /// </summary>
        public ExportedModelInstance[] ParseInstances( IComponentDefinitions componentDefinitions, IEntities entities, System.Threading.CancellationToken cancellationToken )
        {
            // Enumerated once into an array, because the collection is filtered three times below.
            var allEntities = entities.ToArray();

            var editTransformInverse = _editTransformCache.GetEditTransform( entities.Parent ).Inverse;

            var instanceHolders = new List<ExportedModelInstance>();

            // Component instances with any NaN among the 16 matrix entries are dropped. Groups and
            // images are not filtered this way.
            var componentInstances = allEntities
                .OfType<IComponentInstance>()
                .Where( instance => instance.Transformation.All( x => !double.IsNaN( x ) ) );

            foreach ( IComponentInstance instance in componentInstances )
            {
                var parsedInstance = ParseInstance( componentDefinitions, instance, cancellationToken );

                // Left-multiplying by E⁻¹ puts the child into the parent's unedited frame. With no
                // edit in progress the inverse is the identity, and the transform is unchanged.
                parsedInstance = parsedInstance with {Transformation = editTransformInverse * parsedInstance.Transformation};
                instanceHolders.Add( parsedInstance );
            }

            foreach ( IGroup group in allEntities.OfType<IGroup>() )
            {
                var parsedGroup = ParseGroup( componentDefinitions, group, cancellationToken );
                parsedGroup = parsedGroup with {Transformation = editTransformInverse * parsedGroup.Transformation};
                instanceHolders.Add( parsedGroup );
            }

            foreach ( IImage image in allEntities.OfType<IImage>() )
            {
                var parsedImage = ParseImage( componentDefinitions, image, cancellationToken );
                parsedImage = parsedImage with {Transformation = editTransformInverse * parsedImage.Transformation};
                instanceHolders.Add( parsedImage );
            }

            return instanceHolders.ToArray();
        }

        /// <summary>
        /// The transform is the instance transform followed by the definition's edit transform,
        /// then passed through the asset adjustment when the content is an asset. The instance
        /// material is used on both sides. Instances of external-document content are marked
        /// readonly.
        /// </summary>
        public ExportedModelInstance ParseInstance( IComponentDefinitions componentDefinitions, IComponentInstance instance, System.Threading.CancellationToken cancellationToken )
        {
            var parsedDefinition = GetOrParse( componentDefinitions, instance.Definition, cancellationToken );
            var transformation = instance.Transformation * _editTransformCache.GetEditTransform( instance.Definition );

            var layer = GetEffectiveLayer( instance );

            // Parametric options come from the instance, not the definition, so each instance of a
            // shared definition can carry its own.
            string serializedParametricOptions = _parametricOptionsSerializer.ReadFrom(instance);

            var instanceMaterial = _exportIdGenerator.Export( instance.Material );

            return new ExportedModelInstance
            {
                Id = _exportIdGenerator.Export( instance.Id ),
                Definition = parsedDefinition,
                
                FrontMaterial = instanceMaterial,
                BackMaterial = instanceMaterial,
                
                Transformation = GetAdjustedTransformationForAssets(parsedDefinition.Content, transformation),

                Layer = _exportIdGenerator.Export( layer?.Id ),

                IsLayerVisible = CalculateVisibility( layer ),
                IsVisible = instance.IsVisible,

                IsReadonly = parsedDefinition.Content is ExportedGeometryFromExternalDocument,

                AssetParametricOptionsData = serializedParametricOptions
            };
        }

        /// <summary>
        /// Groups on the two location layers named here are tagged SITE; the comparison is
        /// exact and case-sensitive.
        /// </summary>
        public ExportedModelInstance ParseGroup( IComponentDefinitions componentDefinitions, IGroup group, System.Threading.CancellationToken cancellationToken )
        {
            // The effective layer decides the layer id, layer visibility and the SITE check below.
            var groupLayer = GetEffectiveLayer( group );
            var parsedDefinition = GetOrParse( componentDefinitions, group.Definition, cancellationToken );

            // If the effective layer is null, both comparisons fail and the class is UNDEFINED.
            var groupFamilyClass = groupLayer?.Name == "Location Snapshot"
                                || groupLayer?.Name == "Location Terrain"
                                ? FamilyClass.SITE
                                : FamilyClass.UNDEFINED;

            var groupMaterialId = _exportIdGenerator.Export( group.Material );

            return new ExportedModelInstance
            {
                Id = _exportIdGenerator.Export( group.Id ),
                Definition = parsedDefinition,
                
                FrontMaterial = groupMaterialId,
                BackMaterial = groupMaterialId,
                
                Transformation = group.Transformation * _editTransformCache.GetEditTransform( group.Definition ),

                Layer = _exportIdGenerator.Export( groupLayer?.Id ),

                IsLayerVisible = CalculateVisibility( groupLayer ),
                IsVisible = group.IsVisible,
                FamilyClass = groupFamilyClass
            };
        }

        public ExportedModelInstance ParseImage( IComponentDefinitions componentDefinitions, IImage image, System.Threading.CancellationToken cancellationToken )
        {
            // An image has no Definition property here, so the model looks up its definition. It
            // then goes through the same cache as components and groups.
            var imageDefinition = image.Model.GetDefinitionOfEntity( image );
            var layer = GetEffectiveLayer( image );

            return new ExportedModelInstance
            {
                Id = _exportIdGenerator.Export( image.Id ),
                Definition = GetOrParse( componentDefinitions, imageDefinition, cancellationToken ),
                Transformation = image.Transformation * _editTransformCache.GetEditTransform( imageDefinition ),

                Layer = _exportIdGenerator.Export( layer?.Id ),
                IsLayerVisible = CalculateVisibility( layer ),
                IsVisible = image.IsVisible,
            };
        }

        /// <summary>
        /// Returns null when there is no file system provider, no external-document attribute, no
        /// such file, or the load throws DocumentLoadException; ParseDefinition then falls through
        /// to the other content kinds. Otherwise the file is parsed whole as a separate model by a
        /// nested parser. Its faces and materials are tagged with the file name, and the definition
        /// keeps its sub-tree.
        /// </summary>
        public ExportedModelDefinition ParseExternalDocument( IComponentDefinition definition, System.Threading.CancellationToken cancellationToken )
        {
            if (_fileSystemProvider is null)
            {
                return null;
            }

            string externalDocumentFile = _externalDocumentAttributesSerializer.ReadFrom( definition );
            if ( externalDocumentFile is null || !_fileSystemProvider.Exists( externalDocumentFile ) )
            {
                return null;
            }

            // Seeded with the definition's id so ids from the other file are kept apart. It also
            // records which materials the parsed faces request.
            var exportIdGeneratorForExternalDocument = new SketchupExportIdGeneratorForExternalDocument( definition.Id.Value );
            // The null file system provider makes the nested parser's own ParseExternalDocument
            // return null, so nesting stops at one level. The dummy cache keeps edit transforms
            // from this session out of the other file.
            var parser = new SketchupGeometryParser(
                new DummyEditTransformCache(),
                _lightAttributesSerializer,
                _soundAttributesSerializer, 
                _externalDocumentAttributesSerializer,
                _assetAttributeSerializer,
                exportIdGeneratorForExternalDocument,
                fileSystemProvider: null,
                _materialParser,
                _assetManager,
                nativeModelLoader: null,
                _parametricOptionsSerializer,
                _logger );

            try
            {

                // The loaded model is disposed when this block ends, so all data is taken from it
                // inside.
                using ( var model = _nativeModelLoader.LoadModel( externalDocumentFile ) )
                {
                    // Skatter containers are left out for the other file, so only its own
                    // definitions and instances appear.
                    var exportedGeometryFromExternalDocument = parser.ParseCompleteGeometry( model, addSkatterInstances: false, cancellationToken: cancellationToken );
                    // Must follow the geometry parse, because RequestedMaterials is filled while
                    // faces export their material ids.
                    var materialsOfExternalDocument = _materialParser.ParseAllMaterialsFromExternalDocument( exportIdGeneratorForExternalDocument.RequestedMaterials, exportIdGeneratorForExternalDocument, cancellationToken );

                    var billboardConfiguration = GetBillboardConfiguration( definition.Behavior );

                    // The root content is always ExportedGeometry, since ParseTopLevelEntities
                    // builds it. Its faces are reused, but the billboard setting comes from the
                    // referencing definition's behavior, not the other file's root.
                    var requestedDefinition = new ExportedGeometryFromExternalDocument
                    {
                        Faces = ( (ExportedGeometry)exportedGeometryFromExternalDocument.Definition.Content ).Faces,
                        BillboardConfiguration = billboardConfiguration,
                        FileName = externalDocumentFile,
                        Materials = materialsOfExternalDocument
                    };

                    // Loads the parsed tree into a modifiable tree so each definition in it can be
                    // rewritten in one pass.
                    var tree = new ModifiableWorldTree();
                    tree.Set( exportedGeometryFromExternalDocument );

                    // Adjust property data for external document
                    tree.UpdateAll( 
                        x => ( x.Content is ExportedGeometry g ) ? 
                             x with { Content = new ExportedGeometryFromExternalDocument { Faces = g.Faces, BillboardConfiguration = g.BillboardConfiguration, FileName = externalDocumentFile, Materials = materialsOfExternalDocument } } : 
                             x,
                        x => x,
                        x => x );

                    // Keeps the rewritten sub-tree but replaces the id with this definition's own
                    // export id, and the content with requestedDefinition, which carries the outer
                    // billboard setting.
                    return tree.RootInstance.Definition with { Id = _exportIdGenerator.Export( definition.Id ), Content = requestedDefinition };
                }
            }
            catch ( DocumentLoadException e )
            {
                _logger.LogException( e );
                return null;
            }
        }

        /// <summary>
        /// The cache is keyed by export id, so a definition used many times is parsed once. The
        /// entry is stored only after parsing, so nested definitions are cached before their
        /// parent.
        /// </summary>
        private ExportedModelDefinition GetOrParse( IComponentDefinitions componentDefinitions, IComponentDefinition definition, System.Threading.CancellationToken cancellationToken )
        {
            EntityId definitionId = definition.Id;
            var exportId = _exportIdGenerator.Export( definitionId );

            if ( componentDefinitions.TryGetValue( exportId, out var parsedDefinition ) )
            {
                return parsedDefinition;
            }

            parsedDefinition = ParseDefinition( exportId, componentDefinitions, definition, cancellationToken);
            componentDefinitions[exportId] = parsedDefinition;
            return parsedDefinition;
        }

        private ILayer GetEffectiveLayer( IDrawingElement element )
        {
            var layer = element.Layer;

            // Layer zero on a nested element is treated as no layer, so the element takes no layer
            // id and counts as visible. Top-level elements keep layer zero.
            if ( layer != null && layer.IsLayerZero && !element.IsTopLevel )
                return null;

            return layer;
        }

        /// <summary>
        /// Not face-camera gives no billboard; face-camera with shadows not facing the sun gives
        /// shadows facing the camera; both set gives shadows facing the sun.
        /// </summary>
        private BillboardConfiguration GetBillboardConfiguration( IBehavior behaviour )
        {
            if ( !behaviour.AlwaysFaceCamera )
            {
                return BillboardConfiguration.NoBillboard;
            }

            if ( !behaviour.ShadowsFaceSun )
            {
                return BillboardConfiguration.BillboardShadowsFaceCamera;
            }

            return BillboardConfiguration.BillboardShadowsFaceSun;
        }

        /// <summary>
        /// Asset content gets its transform from the asset manager; all other content keeps the
        /// base transform.
        /// </summary>
        private dmat4 GetAdjustedTransformationForAssets( ExportedModelContent content, dmat4 baseTransformation )
        {
            if ( content is ExportedAsset )
            {
                return _assetManager.GetTransformation(baseTransformation);
            }

            return baseTransformation;
        }
    }
}
