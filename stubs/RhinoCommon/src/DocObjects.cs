// Stand-in for RhinoCommon's Rhino.DocObjects (RhinoObject and its kinds, ObjectAttributes, Material, Layer,
// InstanceDefinition, ObjRef, ViewportInfo, EarthAnchorPoint, TextureMapping and the object event args):
// plain state kept by the document's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, Light = 256, InstanceReference = 4096,
        ClipPlane = 536870912, AnyObject = 4294967295,
    }

    public enum ActiveSpace { None = 0, ModelSpace = 1, PageSpace = 2 }

    public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }

    public struct ComponentIndex
    {
        public ComponentIndex(int index) { Index = index; }
        public int Index { get; }
    }

    public class ObjectAttributes
    {
        private Dictionary<string, string> _userStrings = new();

        public int LayerIndex { get; set; }
        public int MaterialIndex { get; set; } = -1;
        public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
        public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
        public string Name { get; set; }

        public string GetUserString(string key) => _userStrings.TryGetValue(key, out var value) ? value : null;

        public bool SetUserString(string key, string value)
        {
            _userStrings[key] = value;
            return true;
        }

        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy._userStrings = new Dictionary<string, string>(_userStrings);
            return copy;
        }
    }

    public class TextureMapping
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class RhinoObject
    {
        internal Dictionary<int, TextureMapping> TextureMappings { get; } = new();

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public RhinoDoc Document { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; } = new();
        public GeometryBase Geometry { get; internal set; }
        public bool IsDeleted { get; internal set; }
        public bool IsInstanceDefinitionGeometry { get; internal set; }
        public bool IsHidden { get; set; }
        public bool IsReference { get; set; }
        public virtual ObjectType ObjectType => ObjectType.None;

        /// <summary>
        /// Always false in this stub, so SubobjectMaterialComponents is always empty, while
        /// RhinoCommon reports objects whose faces carry their own materials.
        /// </summary>
        public bool HasSubobjectMaterials => false;
        public ComponentIndex[] SubobjectMaterialComponents => Array.Empty<ComponentIndex>();

        /// <summary>
        /// The component index is ignored here, while RhinoCommon looks up the material of that
        /// sub-object.
        /// </summary>
        public Material GetMaterial(ComponentIndex componentIndex) => GetMaterial(true);

        /// <summary>The document material at the attributes' index, or null.</summary>
        public Material GetMaterial(bool frontMaterial) => Document?.Materials.FindIndex(Attributes.MaterialIndex);

        public virtual Mesh[] GetMeshes(MeshType meshType) => Array.Empty<Mesh>();

        /// <summary>
        /// forceBuild and firstOnly are ignored in this stub, so meshes are never built on request.
        /// </summary>
        public static ObjRef[] GetRenderMeshes(IEnumerable<RhinoObject> rhinoObjects, bool forceBuild, bool firstOnly)
            => rhinoObjects.Where(o => o.GetMeshes(MeshType.Render).Length > 0).Select(o => new ObjRef(o)).ToArray();

        public int[] GetTextureChannels() => TextureMappings.Keys.ToArray();

        public TextureMapping GetTextureMapping(int channel) => TextureMappings.TryGetValue(channel, out var m) ? m : null;

        public override string ToString() => $"{GetType().Name} {Id}";
    }

    public class MeshObject : RhinoObject
    {
        public new Mesh Geometry => (Mesh)base.Geometry;
        public override ObjectType ObjectType => ObjectType.Mesh;
        public override Mesh[] GetMeshes(MeshType meshType) => new[] { Geometry };
    }

    public class BrepObject : RhinoObject
    {
        public new Brep Geometry => (Brep)base.Geometry;
        public override ObjectType ObjectType => ObjectType.Brep;
        public override Mesh[] GetMeshes(MeshType meshType) => Mesh.CreateFromBrep(Geometry, MeshingParameters.Default);
    }

    public class InstanceObject : RhinoObject
    {
        public override ObjectType ObjectType => ObjectType.InstanceReference;
        public InstanceDefinition InstanceDefinition => Document.InstanceDefinitions.FindId(((InstanceReferenceGeometry)Geometry).ParentIdefId);
        public Transform InstanceXform => ((InstanceReferenceGeometry)Geometry).Xform;
    }

    public class LightObject : RhinoObject
    {
        public override ObjectType ObjectType => ObjectType.Light;
        public Light LightGeometry => (Light)Geometry;
    }

    public class ClippingPlaneObject : RhinoObject
    {
        public override ObjectType ObjectType => ObjectType.ClipPlane;
        public ClippingPlaneSurface ClippingPlaneGeometry => (ClippingPlaneSurface)Geometry;
    }

    public class ObjRef : IDisposable
    {
        private readonly RhinoObject _object;
        public ObjRef(RhinoObject rhinoObject) { _object = rhinoObject; }
        public RhinoObject Object() => _object;
        public Surface Surface() => _object?.Geometry as Surface;
        public void Dispose() { }
    }

    public class Material
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Index { get; internal set; } = -1;
        public string Name { get; set; }
        public System.Drawing.Color DiffuseColor { get; set; } = System.Drawing.Color.White;
        public double Transparency { get; set; }
        public double Reflectivity { get; set; }
        public Guid RenderMaterialInstanceId => RenderMaterial?.Id ?? Guid.Empty;
        public Render.RenderMaterial RenderMaterial { get; set; }
    }

    public class Layer
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Index { get; internal set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class InstanceDefinition
    {
        internal RhinoDoc Document { get; set; }
        internal List<RhinoObject> Objects { get; } = new();

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public bool IsDeleted { get; internal set; }

        public RhinoObject[] GetObjects() => Objects.ToArray();

        /// <summary>0: used by any instance; 1: used by a top-level instance; 2: used inside another definition.</summary>
        public bool InUse(int wayToCheck)
        {
            var users = Document.Objects.Instances.Where(i => !i.IsDeleted && i.InstanceDefinition == this);
            return wayToCheck switch
            {
                1 => users.Any(i => !i.IsInstanceDefinitionGeometry),
                2 => users.Any(i => i.IsInstanceDefinitionGeometry),
                _ => users.Any(),
            };
        }

        public InstanceDefinition[] GetContainers() => Document.InstanceDefinitions
            .Where(d => d.Objects.OfType<InstanceObject>().Any(o => o.InstanceDefinition == this))
            .ToArray();

        public override string ToString() => $"InstanceDefinition {Name} ({Id})";
    }

    public class ViewportInfo
    {
        public ViewportInfo(Display.RhinoViewport viewport)
        {
            CameraLocation = viewport.CameraLocation;
            CameraDirection = viewport.CameraDirection;
            CameraUp = viewport.CameraUp;
            IsPerspectiveProjection = viewport.IsPerspectiveProjection;
            Camera35mmLensLength = viewport.Camera35mmLensLength;
        }

        public Point3d CameraLocation { get; }
        public Vector3d CameraDirection { get; }
        public Vector3d CameraUp { get; }
        public bool IsPerspectiveProjection { get; }
        public double Camera35mmLensLength { get; }
    }

    public class EarthAnchorPoint
    {
        public double EarthBasepointLatitude { get; set; }
        public double EarthBasepointLongitude { get; set; }
        public double EarthBasepointElevation { get; set; }
        public Vector3d ModelNorth { get; set; } = Vector3d.YAxis;
        public bool IsSet { get; set; }
        public bool EarthLocationIsSet() => IsSet;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        public RhinoObjectEventArgs(RhinoObject rhinoObject) { TheObject = rhinoObject; }
        public RhinoObject TheObject { get; }
    }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        public RhinoModifyObjectAttributesEventArgs(RhinoObject rhinoObject, ObjectAttributes oldAttributes)
        {
            RhinoObject = rhinoObject;
            OldAttributes = oldAttributes;
        }

        public RhinoObject RhinoObject { get; }
        public ObjectAttributes OldAttributes { get; }
        public ObjectAttributes NewAttributes => RhinoObject.Attributes;
        public RhinoDoc Document => RhinoObject.Document;
    }
}
