/*
 * Wraps native SketchUp C API handles (the SU*Ref values) in managed objects that implement the
 * Eltador SketchUp interfaces, mostly for reading. Each wrapper keeps its handle and the owning
 * NativeSketchupModel. Most properties query the handle each time they are read, and child handles
 * such as definitions, layers, materials and attribute dictionaries get a new wrapper on every
 * access rather than a cached one. A child handle whose pointer is IntPtr.Zero becomes a null
 * result. Most members that would change the model throw NotSupportedException, and observer
 * registration is either ignored or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.ExtensionMethods;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    /// <summary>
    /// Raised when a document cannot be loaded; the message joins the file path and the native
    /// SUResult, and both are also kept as properties for callers that need them.
    /// </summary>
    public class DocumentLoadException : Exception
    {
        public string FilePath { get; }
        public SUResult Error { get; }

        public DocumentLoadException(string filePath, SUResult error) : base($"Couldn't load {filePath}: {error}")
        {
            FilePath = filePath;
            Error = error;
        }
    }

    /// <summary>
    /// Do is a settable static provider. NativeLayer's static constructor reads it only once, so
    /// swapping the provider after NativeLayer is first used does not change the API version that
    /// class has already stored.
    /// </summary>
    public static class NativeApi {
        /// <summary>
        /// Method provider. Either the dll (the default) or the api provider.
        /// </summary>
        public static INativeApi Do { get; set; } = new NativeApiDll();
    }

    /// <summary>
    /// The base gets a default SUEntityRef, so this collection's own Id comes from an empty handle;
    /// the real entity handle lives in _handle. Dictionaries it returns get the Parent passed in,
    /// not this collection.
    /// </summary>
    public class NativeAttributeDictionariesOfEntity : NativeEntity, IAttributeDictionaries
    {
        private readonly SUEntityRef _handle;

        public NativeAttributeDictionariesOfEntity(NativeSketchupModel model, SUEntityRef handle, IEntity parent) :
            base(model, default(SUEntityRef), parent)
        {
            _handle = handle;
        }

        /// <summary>
        /// Asks the native entity for its dictionaries on each enumeration and yields a fresh
        /// wrapper for each one.
        /// </summary>
        public IEnumerator<IAttributeDictionary> GetEnumerator()
        {
            foreach (var x in _handle.GetAttributeDictionaries()) {
                yield return new NativeAttributeDictionary(NativeModel, x, Parent);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Scans linearly and returns the first dictionary whose name matches exactly, using C#
        /// ordinal, case-sensitive string equality. It returns null when nothing matches, and every
        /// lookup fetches the native list again.
        /// </summary>
        public IAttributeDictionary this[string name] {
            get {
                foreach (var x in _handle.GetAttributeDictionaries()) {
                    if (x.Name == name) {
                        return new NativeAttributeDictionary(NativeModel, x, Parent);
                    }
                }
                return null;
            }
        }
    }
    /// <summary>
    /// Same behaviour as the entity version, but reads the dictionaries attached to the model
    /// handle itself.
    /// </summary>
    public class NativeAttributeDictionariesOfModel : NativeEntity, IAttributeDictionaries
    {
        private readonly SUModelRef _handle;

        public NativeAttributeDictionariesOfModel(NativeSketchupModel model, SUModelRef handle, IEntity parent) :
            base(model, default(SUEntityRef), parent)
        {
            _handle = handle;
        }

        public IEnumerator<IAttributeDictionary> GetEnumerator()
        {
            foreach (var x in _handle.GetAttributeDictionaries()) {
                yield return new NativeAttributeDictionary(NativeModel, x, Parent);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// First exact name match wins; null if none, with a fresh native query on each call.
        /// </summary>
        public IAttributeDictionary this[string name] {
            get {
                foreach (var x in _handle.GetAttributeDictionaries()) {
                    if (x.Name == name) {
                        return new NativeAttributeDictionary(NativeModel, x, Parent);
                    }
                }
                return null;
            }
        }
    }

    public class NativeAttributeDictionary : NativeEntity, IAttributeDictionary
    {
        private readonly SUAttributeDictionaryRef _handle;

        public NativeAttributeDictionary(NativeSketchupModel model, SUAttributeDictionaryRef handle, IEntity parent) :
            base(model, handle, parent)
        {
            _handle = handle;
        }

        public string Name {
            get { return _handle.Name; }
        }

        /// <summary>
        /// Only string values are returned; any other stored type yields null. The temporary typed
        /// value is released in the finally block even if GetValue throws, and the string
        /// conversion runs before that release.
        /// </summary>
        public string this[string key] {
            get {
                var tv = SUTypedValueRef.Create();

                try {
                    _handle.GetValue(key, ref tv);

                    return tv.GetValueType() != SUTypedValueType.STRING ? null : (string) tv;
                } finally {
                    tv.Release();
                }
            }
            // Writing values is not supported through the native wrapper.
            set { throw new NotSupportedException(); }
        }

        public string[] GetKeys()
        {
            return _handle.GetKeys();
        }

        public string DeleteKey(string key)
        {
            throw new NotSupportedException();
        }
    }

    public class NativeBehavior : NativeEntity, IBehavior
    {

        /// <summary>
        /// Copies the native behavior struct once, so later setter calls only change this managed
        /// copy. There is no model and the handle is default, so Model is null and Id comes from an
        /// empty handle. NoScaleMask is converted by its numeric value.
        /// </summary>
        public NativeBehavior(SUComponentBehavior behavior) : base(null, default(SUEntityRef), null)
        {
            AlwaysFaceCamera = behavior.AlwaysFaceCamera;
            ShadowsFaceSun = behavior.ShadowsFaceSun;
            NoScaleMask = (ScaleMask)((int)behavior.NoScaleMask);
        }

        public bool AlwaysFaceCamera { get; set; }

        public bool ShadowsFaceSun { get; }

        public ScaleMask NoScaleMask { get; set; }
    }

    public class NativeCamera : ICamera
    {
        private readonly SUCameraRef _camera;

        /// <summary>
        /// Takes a snapshot of the camera when constructed. Up is the third value from
        /// GetOrientation, and the second value is not stored. Fov and FovIsHeight are filled only
        /// for perspective cameras, so for orthographic ones they keep 0 and false.
        /// </summary>
        public NativeCamera(SUCameraRef camera)
        {
            _camera = camera;

            _camera.GetOrientation(out dvec3 eye, out dvec3 yAxis, out dvec3 zAxis);

            Eye = eye;
            Direction = _camera.Direction;
            Up = zAxis;
            IsPerspective = _camera.Perspective;
            if (IsPerspective) {
                Fov = _camera.PerspectiveFrustrumFov;
                FovIsHeight = _camera.FovIsHeight;
            }

            AspectRatio = _camera.AspectRatio;
        }

        public double AspectRatio { get; }

        public double Fov { get; set; }

        public bool FovIsHeight { get; }

        public dvec3 Eye { get; }

        public dvec3 Direction { get; }

        public dvec3 Up { get; }

        public bool IsPerspective { get; set; }

        // TwoPoint camera is not supported in SketchUp.
        public bool IsTwoPoint => false;

        // Dynamic dispatch casts this value to double/float. Assigning it to int/Int32 leads to InvalidCastException.
        public double OrthographicHeight { get; set; }

        /// <summary>
        /// Cameras built from native handles cannot be repositioned.
        /// </summary>
        public void Set(dvec3 eye, dvec3 direction, dvec3 up)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// A definition is not hosted in an entities collection, so the base gets a null host.
    /// </summary>
    public class NativeComponentDefinition : NativeDrawingElement, IComponentDefinition
    {
        private readonly SUComponentDefinitionRef _handle;

        public NativeComponentDefinition(NativeSketchupModel model, SUComponentDefinitionRef handle) : base(model,
            handle, null)
        {
            _handle = handle;
        }

        public string Name {
            get { return _handle.Name; }
            set { throw new NotSupportedException(); }
        }

        public string Path => null;

        /// <summary>
        /// Each read builds a new NativeEntities over the definition's native entities, with this
        /// definition as its parent.
        /// </summary>
        public IEntities Entities { get { return new NativeEntities(NativeModel, _handle.Entities, this); } }

        /// <summary>
        /// Returns a snapshot of the behavior; changing it does not write back to the definition.
        /// </summary>
        public IBehavior Behavior { get { return new NativeBehavior(_handle.Behavior); } }

        public IComponentInstance[] GetInstances()
        {
            throw new NotSupportedException();
        }

        public void SaveAs(string filePath) {
            throw new NotSupportedException();
        }
    }

    public class NativeComponentInstance : NativeDrawingElement, IComponentInstance
    {
        private readonly SUComponentInstanceRef _handle;

        public NativeComponentInstance(NativeSketchupModel model, SUComponentInstanceRef handle, IEntities host) :
            base(model, handle, host)
        {
            _handle = handle;
        }
        /// <summary>
        /// Builds a new definition wrapper on every access.
        /// </summary>
        public IComponentDefinition Definition { get { return new NativeComponentDefinition(NativeModel, _handle.Definition); } }

        public dmat4 Transformation {
            // The native transform is converted to a GlmSharp dmat4 through
            // NativeTransformation.ToGlm each time it is read.
            get { return NativeTransformation.ToGlm(_handle.Transform); }
            set { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// NativeEntity gets a null parent here, so drawing elements report Parent as null; what
    /// contains them is recorded in Host instead.
    /// </summary>
    public abstract class NativeDrawingElement : NativeEntity, IDrawingElement
    {
        private readonly SUDrawingElementRef _handle;

        protected NativeDrawingElement(NativeSketchupModel model, SUDrawingElementRef handle, IEntities host) :
            base(model, handle, null)
        {
            _handle = handle;
            Host = host;
        }

        public bool IsVisible {
            get { return !_handle.IsHidden; }
        }

        /// <summary>
        /// True when the containing entities collection belongs directly to the model. Host must be
        /// non-null, because it is dereferenced without a check.
        /// </summary>
        public bool IsTopLevel {
            get { return Host.Parent is IModel; }
        }

        public ILayer Layer {
            get {
                // A zero layer pointer means no layer, so the result is null; otherwise a new
                // layer wrapper with no parent is created.
                var layerHandle = _handle.Layer;
                if (layerHandle.Handle == IntPtr.Zero)
                    return null;

                return new NativeLayer(NativeModel, layerHandle, null);
            }
        }

        public IMaterial Material {
            get {
                // A zero material pointer gives null; otherwise a fresh material wrapper is made.
                var materialHandle = _handle.Material;
                if (materialHandle.Handle == IntPtr.Zero)
                    return null;

                return new NativeMaterial(NativeModel, materialHandle, null);
            }
        }

        public Tuple<dvec3, dvec3> Bounds => throw new NotSupportedException();
        public IEntities Host { get; }
    }

    /// <summary>
    /// Wraps one native entities collection. Wrappers it creates use this object as their host, so
    /// IsTopLevel can follow Parent back to the model.
    /// </summary>
    public class NativeEntities : IEntities
    {
        private readonly SUEntitiesRef _handle;
        private readonly NativeSketchupModel _model;

        public NativeEntities(NativeSketchupModel model, SUEntitiesRef handle, IEntitiesHost parent)
        {
            _model = model;
            _handle = handle;
            Parent = parent;
        }

        public IEntitiesHost Parent { get; }

        /// <summary>
        /// Returns faces first, then component instances, then groups, in the order the native
        /// calls list them. Other entity kinds are not included, and each call builds new wrappers.
        /// </summary>
        public IEntity[] ToArray()
        {
            var faces = _handle.GetFaces();
            var instances = _handle.GetInstances();
            var groups = _handle.GetGroups();

            var result = new List<IEntity>();
            result.AddRange(faces.Select(x => new NativeFace(_model, x, this)));
            result.AddRange(instances.Select(x => new NativeComponentInstance(_model, x, this)));
            result.AddRange(groups.Select(x => new NativeGroup(_model, x, this)));
            return result.ToArray();
        }

        /// <summary>
        /// Observing, editing and erasing entities all throw, because only reading is implemented
        /// here.
        /// </summary>
        public void AddObserver(IEntitiesObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(IEntitiesObserver observer)
        {
            throw new NotSupportedException();
        }

        public void ClearAndAddFaces(dvec3[] points, int[] triangleIndices)
        {
            throw new NotSupportedException();
        }

        public void AddBoundingBoxEdges(dvec3 min, dvec3 max)
        {
            throw new NotSupportedException();
        }

        public IComponentInstance AddInstance(IComponentDefinition definition, dmat4 transformation)
        {
            throw new NotSupportedException();
        }

        public void EraseEntities(params IEntity[] entities)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Common base: holds the owning model, the native handle and the logical parent. Id is read
    /// from the handle once at construction.
    /// </summary>
    public abstract class NativeEntity : IEntity
    {
        private readonly SUEntityRef _handle;

        protected NativeEntity(NativeSketchupModel model, SUEntityRef handle, IEntity parent)
        {
            NativeModel = model;
            _handle = handle;
            Parent = parent;
            Id = new EntityId(handle.Id);
        }

        protected NativeSketchupModel NativeModel { get; }

        public EntityId Id { get; }

        public IModel Model => NativeModel;

        /// <summary>
        /// Always false; entities are not tracked for deletion.
        /// </summary>
        public bool IsDeleted { get { return false; } }

        /// <summary>
        /// Passes this as the parent, so the returned dictionaries report this entity as their
        /// Parent.
        /// </summary>
        public IAttributeDictionaries AttributeDictionaries {
            get {
                return new NativeAttributeDictionariesOfEntity(NativeModel, _handle, this);
            }
        }

        /// <summary>
        /// Asking to create a dictionary throws. Otherwise this returns the first exact name match,
        /// or null when no dictionary has that name.
        /// </summary>
        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            if (create) {
                throw new NotSupportedException();
            }
            var handle = _handle;
            var attr = handle.GetAttributeDictionaries();
            foreach (var x in attr) {
                if (x.Name == name) {
                    return new NativeAttributeDictionary(NativeModel, x, this);
                }
            }

            return null;
        }

        public IEntity Parent { get; }

        /// <summary>
        /// Observers are accepted and ignored; no events are ever raised.
        /// </summary>
        public void AddObserver(IEntityObserver observer)
        {

        }

        public void RemoveObserver(IEntityObserver observer)
        {
        }
    }

    public class NativeFace : NativeDrawingElement, IFace
    {
        private readonly SUFaceRef _handle;

        public NativeFace(NativeSketchupModel model, SUFaceRef handle, IEntities host) : base(model, handle, host)
        {
            _handle = handle;
        }
        /// <summary>
        /// Same null-on-zero rule as Material, but for the back side of the face.
        /// </summary>
        public IMaterial BackMaterial {
            get {
                var materialHandle = _handle.BackMaterial;
                if (materialHandle.Handle == IntPtr.Zero)
                    return null;

                return new NativeMaterial(NativeModel, materialHandle, null);
            }
        }

        /// <summary>
        /// The flags are ignored. A new native mesh helper is created on every call, and NativeMesh
        /// takes ownership of it.
        /// </summary>
        public IPolygonMesh Mesh(PolygonMeshFlags flags)
        {
            return new NativeMesh(SUMeshHelperRef.Create(_handle));
        }

        /// <summary>
        /// Always an empty array; adjacency is not computed.
        /// </summary>
        public IFace[] AdjacentFaces()
        {
            return new IFace[0];
        }

        public dvec3 Normal { get { throw new NotSupportedException(); } }
    }

    public class NativeGroup : NativeDrawingElement, IGroup
    {
        private readonly NativeComponentInstance _instance;

        /// <summary>
        /// The group handle is passed both as a drawing element and as a component instance handle.
        /// The inner instance wrapper supplies the definition, entities and transformation.
        /// </summary>
        public NativeGroup(NativeSketchupModel model, SUGroupRef handle, IEntities host) : base(model, handle, host)
        {
            _instance = new NativeComponentInstance(model, handle, host);
        }
        public IComponentDefinition Definition => _instance.Definition;
        public IEntities Entities => _instance.Definition.Entities;

        public dmat4 Transformation => _instance.Transformation;
    }

    public class NativeImageRep : IImageRep
    {
        private readonly byte[] _data;

        /// <summary>
        /// Copies dimensions, bit depth, row padding and pixel bytes out of the native image once
        /// at construction.
        /// </summary>
        public NativeImageRep(SUImageRepRef handle)
        {
            var dims = handle.GetPixelDimensions();
            Width = (int) dims.Item1;
            Height = (int) dims.Item2;
            BitsPerPixel = (int) handle.GetBitsPerPixel();
            RowPadding = (int) handle.GetRowPadding();
            _data = handle.GetData();
        }

        public int BitsPerPixel { get; }
        public int Height { get; }
        public int Width { get; }
        public int RowPadding { get; }

        /// <summary>
        /// Returns the same array on every call, so changes made by a caller show up in later
        /// calls.
        /// </summary>
        public byte[] GetData()
        {
            return _data;
        }
    }

    public class NativeLayer : NativeEntity, ILayer
    {
        private readonly SULayerRef _handle;
        /// <summary>
        /// Set once per process by the static constructor from the first (major) value returned by
        /// SUGetAPIVersion.
        /// </summary>
        private static readonly long ApiVersion;

        static NativeLayer()
        {
            NativeApi.Do.SUGetAPIVersion(out var version, out var _);
            ApiVersion = version;
        }

        public NativeLayer(NativeSketchupModel model, SULayerRef handle, IEntity parent) : base(model, handle, parent)
        {
            _handle = handle;
        }

        public bool IsVisible => _handle.IsVisible;

        /// <summary>
        /// Compares raw pointers with the model's LayerZero handle, so this depends on
        /// NativeSketchupModel exposing that handle.
        /// </summary>
        public bool IsLayerZero => _handle.Handle == NativeModel.LayerZero.Handle;

        public string Name => _handle.Name;

        public ILayerFolder Folder {
            get {
                // Before API major version 9 the ParentFolder call is skipped and null is
                // returned.
                if (ApiVersion < 9) {
                    return null;
                }
                var folderHandle = _handle.ParentFolder;
                if (folderHandle.Handle == IntPtr.Zero)
                    return null;

                return new NativeLayerFolder(NativeModel, folderHandle, null);
            }
        }
    }

    class NativeLayerFolder : NativeEntity, ILayerFolder
    {
        private readonly SULayerFolderRef _handle;

        public bool IsVisible { get { return _handle.IsVisible; } }

        /// <summary>
        /// Child folder handles with a zero pointer are skipped, so the array may be shorter than
        /// the native list, or empty.
        /// </summary>
        public ILayerFolder[] Folders {
            get {
                var folders = _handle.ChildFolders;
                var res = new List<ILayerFolder>();
                foreach (var folderHandle in folders) {
                    if (folderHandle.Handle != IntPtr.Zero) {
                        res.Add(new NativeLayerFolder(NativeModel, folderHandle, null));
                    }
                }
                return res.ToArray();
            }
        }

        public ILayerFolder Folder {
            get {
                // A zero parent pointer means the folder has no parent folder, so null is
                // returned.
                var folderHandle = _handle.ParentFolder;
                if (folderHandle.Handle == IntPtr.Zero)
                    return null;

                return new NativeLayerFolder(NativeModel, folderHandle, null);
            }
        }

        public ILayer[] Layers {
            get {
                // As with Folders, zero handles are dropped and each layer gets a new wrapper with
                // no parent.
                var layers = _handle.Layers;
                var res = new List<ILayer>();
                foreach (var layerHandle in layers)
                {
                    if (layerHandle.Handle != IntPtr.Zero)
                    {
                        res.Add(new NativeLayer(NativeModel, layerHandle, null));
                    }
                }
                return res.ToArray();
            }
        }
        public NativeLayerFolder(NativeSketchupModel model, SULayerFolderRef handle, IEntity parent) :
            base(model, handle, parent)
        {
            _handle = handle;
        }
    }

    public class NativeMaterial : NativeEntity, IMaterial
    {
        private readonly SUMaterialRef _handle;

        public NativeMaterial(NativeSketchupModel model, SUMaterialRef handle, IEntity parent) : base(model, handle, parent)
        {
            _handle = handle;
        }

        /// <summary>
        /// Alpha maps to the native opacity value and can only be read.
        /// </summary>
        public double Alpha { get { return _handle.Opacity; } set { throw new NotSupportedException(); } }

        public gvec4<byte> Color {
            get { return _handle.Color; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The native material type is converted to MaterialType by its numeric value.
        /// </summary>
        public MaterialType MaterialType => (MaterialType)_handle.MaterialType;

        /// <summary>
        /// Not read from the native material, so it holds the enum default until something assigns
        /// it.
        /// </summary>
        public ColorizeType ColorizeType { get; set; }

        public double[] ColorizeDeltas => throw new NotSupportedException();

        public string Name => _handle.Name;

        /// <summary>
        /// No separate display name is available natively, so the internal name is reused.
        /// </summary>
        public string DisplayName => Name;

        public ITexture Texture {
            get {
                var handle = _handle.Texture;
                if (handle.Handle == IntPtr.Zero)
                    return null;

                // The texture wrapper gets this material as its parent.
                return new NativeTexture(NativeModel, handle, this);
            }
        }

        public bool UsesAlpha => _handle.UseOpacity;

        public void SetTexture(string filename)
        {
            throw new NotSupportedException();
        }
    }

    public class NativeMaterials : IMaterials
    {
        private readonly NativeSketchupModel _model;
        private readonly SUModelRef _modelRef;

        public NativeMaterials(NativeSketchupModel model, SUModelRef modelRef)
        {
            _model = model;
            _modelRef = modelRef;
        }

        public IMaterial[] GetAllMaterials()
        {
            // Each call wraps every material in the model in a new NativeMaterial with no parent.
            return _modelRef.GetMaterials().Select(x => (IMaterial) new NativeMaterial(_model, x, null)).ToArray();
        }

        public IMaterial Add(string name)
        {
            throw new NotSupportedException();
        }

        public void AddObserver(IMaterialsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(IMaterialsObserver observer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always reads null, and assignments are silently ignored.
        /// </summary>
        public IMaterial Current { get { return null; } set { } }
    }

    /// <summary>
    /// Owns a native mesh helper that is released only by the finalizer, so its native memory stays
    /// allocated until garbage collection finalizes this object. Nothing else should release the
    /// handle.
    /// </summary>
    public class NativeMesh : IPolygonMesh
    {
        private readonly SUMeshHelperRef _mesh;

        public NativeMesh(SUMeshHelperRef mesh)
        {
            _mesh = mesh;
        }

        ~NativeMesh()
        {
            _mesh.Release();
        }

        public vec3[] GetPoints()
        {
            // Converts the native double-precision vertices to float vectors.
            return _mesh.GetVertices().Select(x => x.ToFloatVec3()).ToArray();
        }

        public int[] GetPolygons()
        {
            // Converts the native vertex indices to int.
            return _mesh.GetVertexIndices().Select(x => (int) x).ToArray();
        }

        public vec3[] GetNormals()
        {
            return _mesh.GetNormals().Select(x => x.ToFloatVec3()).ToArray();
        }

        public vec2[] GetUvs(bool front)
        {
            var arr = front ? _mesh.GetFrontUvs() : _mesh.GetBackUvs();
            // Native UVs are homogeneous (x, y, z), so each is divided by z. For example, (0.5, 1,
            // 2) becomes (0.25, 0.5).
            return arr.Select(x => new vec2((float) (x.x/x.z), (float) (x.y/x.z))).ToArray();
        }
    }

    public class NativePage : NativeEntity, IPage
    {
        private readonly SUSceneRef _handle;

        public NativePage(NativeSketchupModel model, SUSceneRef handle, IEntity parent) : base(model, handle, parent)
        {
            _handle = handle;
        }

        public string Name {
            get { return _handle.Name; }
            set { throw new NotSupportedException(); }
        }

        public bool UseCamera => _handle.UseCamera;

        /// <summary>
        /// Creates a new camera snapshot from the scene on each read.
        /// </summary>
        public ICamera Camera => new NativeCamera(_handle.Camera);

        public bool UseHiddenGeometry => _handle.UseHiddenGeometry;

        public bool UseHiddenObjects => _handle.UseHiddenObjects;

        /// <summary>
        /// The hidden entity, layer and folder lists are always empty, whatever the Use flags
        /// report.
        /// </summary>
        public IEntity[] HiddenEntities => new IEntity[0];

        public bool UseHiddenLayers => _handle.UseHiddenLayers;

        public ILayer[] HiddenLayers => new ILayer[0];

        public ILayerFolder[] HiddenLayerFolders => new ILayerFolder[0];

        public bool UseShadowInfo => _handle.UseShadowInfo;

        /// <summary>
        /// A new shadow-info wrapper is created on each read, with this page as its parent.
        /// </summary>
        public IShadowInfo ShadowInfo => new NativeShadowInfo(NativeModel, _handle.ShadowInfo, this);

        public bool UseSectionPlanes => _handle.UseSectionPlanes;

        /// <summary>
        /// Not read from the native scene; it starts at 0 and only changes when assigned.
        /// </summary>
        public double TransitionTime { get; set; }
    }

    public class NativePages : IPages
    {
        private readonly NativeSketchupModel _model;
        private readonly SUModelRef _modelRef;

        public NativePages(NativeSketchupModel model, SUModelRef modelRef)
        {
            _model = model;
            _modelRef = modelRef;
        }

        public IModel Parent => _model;

        public IPage[] ToArray()
        {
            // Each call wraps every scene in the model in a new NativePage with no parent.
            return _modelRef.GetScenes().Select(x => (IPage) new NativePage(_model, x, null)).ToArray();
        }

        /// <summary>
        /// Page observers are accepted and ignored.
        /// </summary>
        public void AddObserver(IPagesObserver observer)
        {
        }

        public void RemoveObserver(IPagesObserver observer)
        {
        }

        public IPage AddPage(string name)
        {
            throw new NotSupportedException();
        }

        public bool ErasePage(IPage page)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Neither reading nor setting the selected page is supported.
        /// </summary>
        public IPage SelectedPage { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }
}
