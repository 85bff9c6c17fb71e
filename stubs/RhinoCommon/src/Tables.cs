// Stand-in for RhinoCommon's Rhino.DocObjects.Tables (object, material, light, layer, instance-definition and
// named-view tables, with their table events): plain lists that raise RhinoDoc's static events as Rhino does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public enum MaterialTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
    public enum LightTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4 }
    public enum LayerTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
    public enum InstanceDefinitionTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4 }

    public class MaterialTableEventArgs : EventArgs
    {
        public RhinoDoc Document { get; internal set; }
        public MaterialTableEventType EventType { get; internal set; }
        public int Index { get; internal set; }
        public Material OldSettings { get; internal set; }
    }

    public class LightTableEventArgs : EventArgs
    {
        public RhinoDoc Document { get; internal set; }
        public LightTableEventType EventType { get; internal set; }
        public LightObject NewState { get; internal set; }
    }

    public class LayerTableEventArgs : EventArgs
    {
        public RhinoDoc Document { get; internal set; }
        public LayerTableEventType EventType { get; internal set; }
        public Layer NewState { get; internal set; }
    }

    public class InstanceDefinitionTableEventArgs : EventArgs
    {
        public RhinoDoc Document { get; internal set; }
        public InstanceDefinitionTableEventType EventType { get; internal set; }
        public InstanceDefinition NewState { get; internal set; }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new();

        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        internal IEnumerable<InstanceObject> Instances => _objects.OfType<InstanceObject>();

        public int Count => _objects.Count(o => !o.IsDeleted);

        internal T Attach<T>(T obj, GeometryBase geometry, ObjectAttributes attributes, bool definitionGeometry = false) where T : RhinoObject
        {
            obj.Document = _doc;
            obj.Geometry = geometry;
            obj.Attributes = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = _doc.Layers.CurrentLayerIndex };
            obj.IsInstanceDefinitionGeometry = definitionGeometry;
            _objects.Add(obj);
            if (!definitionGeometry) RhinoDoc.RaiseAddRhinoObject(obj);
            return obj;
        }

        internal RhinoObject AttachAny(GeometryBase geometry, ObjectAttributes attributes, bool definitionGeometry) => geometry switch
        {
            Mesh => Attach(new MeshObject(), geometry, attributes, definitionGeometry),
            Brep => Attach(new BrepObject(), geometry, attributes, definitionGeometry),
            InstanceReferenceGeometry => Attach(new InstanceObject(), geometry, attributes, definitionGeometry),
            ClippingPlaneSurface => Attach(new ClippingPlaneObject(), geometry, attributes, definitionGeometry),
            _ => throw new ArgumentException($"Unsupported geometry {geometry?.GetType().Name}"),
        };

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => Attach(new MeshObject(), mesh, attributes).Id;

        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) => Attach(new BrepObject(), brep, attributes).Id;

        public Guid AddClippingPlane(ClippingPlaneSurface plane, ObjectAttributes attributes = null) => Attach(new ClippingPlaneObject(), plane, attributes).Id;

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            var definition = _doc.InstanceDefinitions[instanceDefinitionIndex];
            if (definition == null) return Guid.Empty;
            return Attach(new InstanceObject(), new InstanceReferenceGeometry(definition.Id, instanceXform), attributes).Id;
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id && !o.IsDeleted);

        public RhinoObject Find(Guid id) => FindId(id);

        public IEnumerable<RhinoObject> AllObjectsSince(uint runtimeSerialNumber) => _objects.ToList();

        public RhinoObject[] FindByObjectType(ObjectType filter) =>
            _objects.Where(o => !o.IsDeleted && !o.IsInstanceDefinitionGeometry && (o.ObjectType & filter) != 0).ToArray();

        public bool Delete(RhinoObject obj, bool quiet = true) => Delete(obj?.Id ?? Guid.Empty, quiet);

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null || obj.IsInstanceDefinitionGeometry) return false;
            obj.IsDeleted = true;
            RhinoDoc.RaiseDeleteRhinoObject(obj);
            return true;
        }

        /// <summary>Applies <paramref name="xform"/> to the object's geometry; with deleteOriginal the object is
        /// replaced (delete event, then add event, same id) as Rhino does.</summary>
        public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
        {
            if (obj == null || obj.IsDeleted) return Guid.Empty;
            var geometry = obj.Geometry.Duplicate();
            geometry.Transform(xform);
            if (!deleteOriginal)
                return AttachAny(geometry, obj.Attributes, false).Id;
            obj.IsDeleted = true;
            RhinoDoc.RaiseDeleteRhinoObject(obj);
            var replacement = (RhinoObject)Activator.CreateInstance(obj.GetType());
            replacement.Id = obj.Id;
            Attach(replacement, geometry, obj.Attributes);
            return replacement.Id;
        }

        /// <summary>Finds the object by id, so the wrapper of an object that Transform replaced still reaches it.</summary>
        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
        {
            obj = obj == null ? null : FindId(obj.Id);
            if (obj == null) return false;
            var old = obj.Attributes;
            obj.Attributes = newAttributes.Duplicate();
            RhinoDoc.RaiseModifyObjectAttributes(new RhinoModifyObjectAttributesEventArgs(obj, old));
            return true;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.Where(o => !o.IsDeleted && !o.IsInstanceDefinitionGeometry).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MaterialTable : IEnumerable<Material>
    {
        private readonly RhinoDoc _doc;
        private readonly List<Material> _materials = new();

        internal MaterialTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _materials.Count;
        public Material this[int index] => _materials[index];

        public Material FindIndex(int index) => index >= 0 && index < _materials.Count ? _materials[index] : null;

        public int Add(Material material)
        {
            material.Index = _materials.Count;
            _materials.Add(material);
            RhinoDoc.RaiseMaterialTableEvent(new MaterialTableEventArgs { Document = _doc, EventType = MaterialTableEventType.Added, Index = material.Index });
            return material.Index;
        }

        /// <summary>Replaces the settings at <paramref name="index"/>; the old settings go with the Modified event.</summary>
        public bool Modify(Material newSettings, int index, bool quiet)
        {
            var old = FindIndex(index);
            if (old == null) return false;
            newSettings.Index = index;
            newSettings.Id = old.Id;
            _materials[index] = newSettings;
            RhinoDoc.RaiseMaterialTableEvent(new MaterialTableEventArgs { Document = _doc, EventType = MaterialTableEventType.Modified, Index = index, OldSettings = old });
            return true;
        }

        public IEnumerator<Material> GetEnumerator() => _materials.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LightTable : IEnumerable<LightObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<LightObject> _lights = new();

        internal LightTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _lights.Count;
        public LightObject this[int index] => _lights[index];
        public Render.Sun Sun { get; } = new();

        public int Add(Light light, ObjectAttributes attributes = null)
        {
            var obj = new LightObject { Document = _doc, Geometry = light, Attributes = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = _doc.Layers.CurrentLayerIndex } };
            _lights.Add(obj);
            RhinoDoc.RaiseLightTableEvent(new LightTableEventArgs { Document = _doc, EventType = LightTableEventType.Added, NewState = obj });
            return _lights.Count - 1;
        }

        public bool Delete(int index, bool quiet)
        {
            if (index < 0 || index >= _lights.Count || _lights[index].IsDeleted) return false;
            _lights[index].IsDeleted = true;
            RhinoDoc.RaiseLightTableEvent(new LightTableEventArgs { Document = _doc, EventType = LightTableEventType.Deleted, NewState = _lights[index] });
            return true;
        }

        public IEnumerator<LightObject> GetEnumerator() => _lights.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc _doc;
        private readonly List<Layer> _layers = new();

        internal LayerTable(RhinoDoc doc)
        {
            _doc = doc;
            _layers.Add(new Layer { Name = "Default", Index = 0 });
        }

        public int Count => _layers.Count;
        public Layer this[int index] => _layers[index];
        public int CurrentLayerIndex { get; set; }

        public int Add(string name, System.Drawing.Color color)
        {
            var layer = new Layer { Name = name, Index = _layers.Count };
            _layers.Add(layer);
            RhinoDoc.RaiseLayerTableEvent(new LayerTableEventArgs { Document = _doc, EventType = LayerTableEventType.Added, NewState = layer });
            return layer.Index;
        }

        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            if (layerIndex < 0 || layerIndex >= _layers.Count) return false;
            var layer = _layers[layerIndex];
            layer.Name = newSettings.Name;
            layer.IsVisible = newSettings.IsVisible;
            RhinoDoc.RaiseLayerTableEvent(new LayerTableEventArgs { Document = _doc, EventType = LayerTableEventType.Modified, NewState = layer });
            return true;
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        private readonly RhinoDoc _doc;
        private readonly List<InstanceDefinition> _definitions = new();

        internal InstanceDefinitionTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _definitions.Count(d => !d.IsDeleted);
        public InstanceDefinition this[int index] => index >= 0 && index < _definitions.Count && !_definitions[index].IsDeleted ? _definitions[index] : null;

        internal InstanceDefinition FindId(Guid id) => _definitions.FirstOrDefault(d => d.Id == id);

        public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes)
            => Add(name, description, basePoint, new[] { geometry }, new[] { attributes });

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            var definition = new InstanceDefinition { Document = _doc, Name = name, Description = description, Index = _definitions.Count };
            Fill(definition, geometry, attributes);
            _definitions.Add(definition);
            RhinoDoc.RaiseInstanceDefinitionTableEvent(new InstanceDefinitionTableEventArgs { Document = _doc, EventType = InstanceDefinitionTableEventType.Added, NewState = definition });
            return definition.Index;
        }

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            var definition = this[idefIndex];
            if (definition == null) return false;
            foreach (var old in definition.Objects) old.IsDeleted = true;
            definition.Objects.Clear();
            Fill(definition, newGeometry, newAttributes);
            RhinoDoc.RaiseInstanceDefinitionTableEvent(new InstanceDefinitionTableEventArgs { Document = _doc, EventType = InstanceDefinitionTableEventType.Modified, NewState = definition });
            return true;
        }

        /// <summary>Fails while a top-level instance uses the definition, unless deleteReferences is set.</summary>
        public bool Delete(int idefIndex, bool deleteReferences, bool quiet)
        {
            var definition = this[idefIndex];
            if (definition == null) return false;
            var users = _doc.Objects.Instances.Where(i => !i.IsDeleted && !i.IsInstanceDefinitionGeometry && i.InstanceDefinition == definition).ToList();
            if (users.Count > 0 && !deleteReferences) return false;
            foreach (var user in users) _doc.Objects.Delete(user, true);
            definition.IsDeleted = true;
            RhinoDoc.RaiseInstanceDefinitionTableEvent(new InstanceDefinitionTableEventArgs { Document = _doc, EventType = InstanceDefinitionTableEventType.Deleted, NewState = definition });
            return true;
        }

        private void Fill(InstanceDefinition definition, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            foreach (var (g, a) in geometry.Zip(attributes))
                definition.Objects.Add(_doc.Objects.AttachAny(g, a, true));
        }

        public IEnumerator<InstanceDefinition> GetEnumerator() => _definitions.Where(d => !d.IsDeleted).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ViewInfo
    {
        internal ViewInfo(string name, ViewportInfo viewport) { Name = name; Viewport = viewport; }
        public string Name { get; }
        public ViewportInfo Viewport { get; }
    }

    public class NamedViewTable : IEnumerable<ViewInfo>
    {
        private readonly List<ViewInfo> _views = new();

        public int Count => _views.Count;
        public ViewInfo this[int index] => _views[index];

        /// <summary>Saves the viewport's current camera under <paramref name="name"/> (replacing a view of that name).</summary>
        public int Add(string name, Display.RhinoViewport viewport)
        {
            int existing = FindByName(name);
            var view = new ViewInfo(name, new ViewportInfo(viewport));
            if (existing >= 0) { _views[existing] = view; return existing; }
            _views.Add(view);
            return _views.Count - 1;
        }

        public int FindByName(string name) => _views.FindIndex(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Delete(int index)
        {
            if (index < 0 || index >= _views.Count) return false;
            _views.RemoveAt(index);
            return true;
        }

        public IEnumerator<ViewInfo> GetEnumerator() => _views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
