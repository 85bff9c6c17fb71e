/*
 * Opens a model file through the native API and exposes it as an IModel. The static constructor
 * initializes the native library before the first instance exists. Each instance then loads its
 * file and builds the materials and pages wrappers, which it keeps for its whole life. Entities,
 * the view, shadow info and attribute dictionaries are wrapped anew on each access, all sharing
 * the one native model ref. Disposal releases that ref, so every wrapper handed out depends on the
 * model staying undisposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static Eltador.Sketchup.SketchupApi.NativeImpl.NativeApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public class NativeSketchupModel : Disposable, IModel
    {
        private SUModelRef _model;

        /// <summary>
        /// Runs once per process before any instance is built, so the native library is ready
        /// before CreateFromFile is called.
        /// </summary>
        static NativeSketchupModel()
        {
            Do.SUInitialize();
        }

        public NativeSketchupModel(in string filePath)
        {
            Path = filePath;
            // The native model must exist before the materials and pages wrappers are built,
            // because both receive _model.
            _model = SUModelRef.CreateFromFile(filePath);
            Materials = new NativeMaterials(this, _model);
            Pages = new NativePages(this, _model);

            LayerZero = _model.GetLayerZero();
        }

        /// <summary>
        /// Returns a new wrapper on every access rather than a cached one.
        /// </summary>
        public IAttributeDictionaries AttributeDictionaries =>
            new NativeAttributeDictionariesOfModel(this, _model, null);

        /// <summary>
        /// Searches the model's dictionaries linearly and returns the first one whose name matches
        /// exactly, or null when none does; asking to create one throws.
        /// </summary>
        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            if (create)
                throw new NotSupportedException();

            foreach (var attributeDictionaryRef in _model.GetAttributeDictionaries())
            {
                if (attributeDictionaryRef.Name == name)
                    return new NativeAttributeDictionary(this, attributeDictionaryRef, null);
            }

            return null;
        }

        /// <summary>
        /// Reports the bounding box of the model's top-level entities as a (min, max) pair of
        /// points, recomputed on each read.
        /// </summary>
        public System.Tuple<dvec3, dvec3> Bounds
        {
            get
            {
                var entities = _model.GetEntities();
                var value = entities.BoundingBox;
                return new System.Tuple<dvec3, dvec3>(value.MinPoint, value.MaxPoint);
            }
        }

        public IEntities Entities
        {
            get
            {
                var entities = _model.GetEntities();
                return new NativeEntities(this, entities, this);
            }
        }

        public ILayers Layers => throw new NotSupportedException();

        public SULayerRef LayerZero { get; }

        public IPages Pages { get; }

        public dmat4 EditTransform => throw new NotSupportedException();

        public ISelection Selection => throw new NotSupportedException();

        public dvec3? RayTest(dvec3 point, dvec3 direction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each read wraps the same native model in a new view object.
        /// </summary>
        public IView ActiveView => new NativeView(_model);

        /// <summary>
        /// Strips folder and extension from the opened path, so a path ending in house.skp gives
        /// the title house.
        /// </summary>
        public string Title => System.IO.Path.GetFileNameWithoutExtension(Path);

        public string Path { get; }

        public IEntity[] ActivePath => throw new NotSupportedException();

        public IMaterials Materials { get; }
        public bool IsGeoreferenced => throw new NotSupportedException();

        /// <summary>
        /// Fetches the shadow-info handle from the native model on every read and wraps it without
        /// a parent entity.
        /// </summary>
        public IShadowInfo ShadowInfo
        {
            get
            {
                Do.SUModelGetShadowInfo(_model, out var shadowInfo);
                return new NativeShadowInfo(this, shadowInfo, null);
            }
        }

        public IRenderingOptions RenderingOptions => throw new NotSupportedException();

        public IOptionsManager Options => throw new NotSupportedException();
        public bool IsValid => throw new NotSupportedException();

        public void AddObserver(IModelObserver observer)
        {
        }

        public void RemoveObserver(IModelObserver observer)
        {
        }

        public void AddObserver(IDefinitionsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(IDefinitionsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void AddObserver(IToolsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(IToolsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void SelectTool(ITool tool)
        {
            throw new NotSupportedException();
        }

        public bool PushTool(ITool tool)
        {
            throw new NotSupportedException();
        }

        public void PopTool()
        {
            throw new NotSupportedException();
        }

        public int GetActiveToolId()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wraps each native component definition in the order the native API returns them, one
        /// wrapper per ref.
        /// </summary>
        public IComponentDefinition[] Definitions() =>
            Array.ConvertAll(_model.GetComponentDefinitions(), x => (IComponentDefinition) new NativeComponentDefinition(this, x));

        public IComponentDefinition GetDefinitionOfEntity(IEntity entity)
        {
            throw new NotSupportedException();
        }

        public dvec4? ActiveSectionPlane()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always returns an empty dictionary, so callers see no scattered instances for any
        /// definition.
        /// </summary>
        public Dictionary<IComponentDefinition, dmat4[]> GetSkatteredInstances()
        {
            return new Dictionary<IComponentDefinition, dmat4[]>();
        }

        /// <summary>
        /// Always returns an empty array whatever definition is passed.
        /// </summary>
        public dmat4[] GetSkatteredInstances(IComponentDefinition definition)
        {
            return new dmat4[]{};
        }

        public IComponentDefinition CreateDefinition(string name)
        {
            throw new NotSupportedException();
        }

        public IComponentInstance CreateInstance(IComponentDefinition definition, dmat4 transformation)
        {
            throw new NotSupportedException();
        }

        public void PlaceComponent(IComponentDefinition definition, bool repeat)
        {
            throw new NotSupportedException();
        }

        public bool StartOperation(string name, bool transparent)
        {
            throw new NotSupportedException();
        }

        public bool AbortOperation()
        {
            throw new NotSupportedException();
        }

        public bool CommitOperation()
        {
            throw new NotSupportedException();
        }

        public bool CloseActive()
        {
            throw new NotSupportedException();
        }

        public IEntity[] FindEntityById(params EntityId[] entityIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Releases the native model whether disposing is true or false; wrappers handed out
        /// earlier hold refs obtained from it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _model.Release();
        }
    }
}
