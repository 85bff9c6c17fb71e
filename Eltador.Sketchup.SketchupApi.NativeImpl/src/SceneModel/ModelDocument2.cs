/*
 * Opens a model file through the native SketchUp API and presents it as a ModelDocument. The
 * static constructor runs SUInitialize before the first document is built. Each instance
 * constructor then loads the file and sets up the material collection and first layer, all sharing
 * the one native Model that Dispose releases. Bounds, hierarchy, definitions, title and materials
 * are answered from that Model, while editing, tools, observers, views and selection throw
 * NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Infrastructure;

namespace SceneModel
{
    public class ModelDocument2 : Hashable,
        ModelDocument
    {
        /// <summary>
        /// This runs once per application domain, before any ModelDocument2 is created, so the
        /// native API is initialized before Model.FromFile is called.
        /// </summary>
        static ModelDocument2()
        {
            SketchUpNative.SUInitialize();
        }

        public ModelDocument2(string path)
        {
            this._path = path;
            // The native model must exist before the material collection and layer lookup below
            // can use it.
            this._impl = Model.FromFile(path);
            this._materials = new MaterialCollection(this, _impl);
            // The first layer is captured once here and returned unchanged by LayerZero.
            this._layerZero = _impl.GetFirstLayer();
        }

        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            throw new NotSupportedException();
        }

        public Tuple<dvec3, dvec3> Bounds
        {
            get {
                // Bounds come from the bounding box of the model's entity list and are returned as
                // a (min, max) pair in double precision.
                var box = _impl.GetEntities().BoundingBox;
                return Tuple.Create(box.MinPoint, box.MaxPoint); 
            }
        }

        public IEntityCollection Hierarchy {
            get {
                // A new EntityCollection with a null parent is built on every read, so two reads
                // return different wrapper objects over the same native entities.
                var all = _impl.GetEntities();
                return new EntityCollection(this, all, null);
            }
        }

        /// <summary>
        /// Layers, pages, edit transform, selection, ray tests, the active view, shadows and
        /// rendering options are not available here; each throws NotSupportedException.
        /// </summary>
        public Layers Layers
        {
            get { throw new NotSupportedException(); }
        }
        public Pages Pages
        {
            get { throw new NotSupportedException(); }
        }
        public mat4 EditTransform
        {
            get { throw new NotSupportedException(); }
        }
        public Selection Selection
        {
            get { throw new NotSupportedException(); }
        }
        public dvec3? RayTest(dvec3 point, dvec3 direction)
        {
            throw new NotSupportedException();
        }
        public View.Camera ActiveView
        {
            get { throw new NotSupportedException(); }
        }
        public string Title
        {
            // The title is derived from Path; for models/house.skp it is house.
            get { return System.IO.Path.GetFileNameWithoutExtension(this.Path); }
        }
        public string Path
        {
            get { return this._path; }
        }

        public IMaterials Materials
        {
            get { return _materials; }
        }

        public Shadow ShadowInfo
        {
            get { throw new NotSupportedException(); }
        }

        public RenderingOptions RenderingOptions {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Every observer registration and removal on this document throws NotSupportedException,
        /// so no change notifications are delivered.
        /// </summary>
        public void AddObserver(PageObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(PageObserver observer)
        {
            throw new NotSupportedException();
        }

        public void AddObserver(Selection.SelectionObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(Selection.SelectionObserver observer)
        {
            throw new NotSupportedException();
        }

        public void AddObserver(MaterialsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void RemoveObserver(MaterialsObserver observer)
        {
            throw new NotSupportedException();
        }

        public void SelectTool(ToolBase tool)
        {
            throw new NotSupportedException();
        }
        public bool PushTool(ToolBase tool)
        {
            throw new NotSupportedException();
        }
        public void PopTool()
        {
            throw new NotSupportedException();
        }

        public IComponentDefinition[] Definitions()
        {
            // Each call wraps every native component definition in a new ComponentDefinition tied
            // to this document.
            return _impl.GetComponentDefinitions().Select(x =>
                (IComponentDefinition)
                new ComponentDefinition(this, x)).ToArray();
        }
        public IComponentDefinition GetDefinitionOfEntity(IElement entity)
        {
            throw new NotImplementedException();
        }

        public IElement[] ActivePath()
        {
            throw new NotSupportedException();
        }

        public vec4? ActiveSectionPlane()
        {
            throw new NotSupportedException();
        }

        public Dictionary<IComponentDefinition, mat4[]> GetSkatteredInstances()
        {
            // This always returns an empty map, and the per-definition overload below likewise
            // returns an empty array.
            return new Dictionary<IComponentDefinition, mat4[]>();
        }

        public mat4[] GetSkatteredInstances(IComponentDefinition definition)
        {
            return new mat4[0];
        }

        public IComponentDefinition CreateDefinition(string name)
        {
            throw new NotSupportedException();
        }

        public IComponentInstance CreateInstance(
            IComponentDefinition definition,
            mat4 transformation
        )
        {
            throw new NotSupportedException();
        }

        public void PlaceComponent(
            IComponentDefinition definition,
            bool repeat
        )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Operations cannot be started, aborted or committed here; each of these calls throws.
        /// </summary>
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

        public void CloseActive()
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs first, and then the shared native Model is released.
            base.Dispose(disposing);
            _impl.Release();
        }

        readonly string _path;
        readonly Model _impl;
        readonly IMaterials _materials;
        readonly Layer2 _layerZero;

        public Layer2 LayerZero
        {
            get { return _layerZero; }
        }
    }
}
