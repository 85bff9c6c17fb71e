/*
 * Wraps native handles in small structs so the rest of the program can read models, entities,
 * materials, layers, cameras, images and meshes through properties. Each getter makes a fresh
 * native call and returns plain values, arrays or other ref structs, so nothing is cached and
 * repeated reads repeat the calls. Kinds link through implicit conversions in chains, such as face
 * to drawing element to entity. C# applies only one user-defined conversion at a time, so reaching
 * entity members from a face takes two conversions. Lists share one shape: read a count, allocate
 * a managed array of that length, then have the native call fill it.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;
using static Eltador.Sketchup.SketchupApi.NativeImpl.NativeApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    /// <summary>
    /// These ref structs only copy an IntPtr; every copy points at the same native object, and none
    /// of them release it except where Release is shown.
    /// </summary>
    public struct SUAttributeDictionaryRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Each implicit conversion makes a native call rather than a cast.
        /// </summary>
        public static implicit operator SUEntityRef(SUAttributeDictionaryRef attributeDictionary)
        {
            return Do.SUAttributeDictionaryToEntity(attributeDictionary);
        }

        public string Name
        {
            get
            {
                // The native string is created before the call and released in finally, even if
                // the call or the conversion throws.
                var suName = SUStringRef.Create();
                try
                {
                    // The string goes by ref so the native call can write the name into the
                    // instance created above; definition, layer and material names repeat this
                    // same shape.
                    Do.SUAttributeDictionaryGetName(this, ref suName);
                    return suName.ToString();
                }
                finally
                {
                    suName.Release();
                }
            }
        }

        /// <summary>
        /// The caller creates typedValue and releases it.
        /// </summary>
        public void GetValue(in string key, ref SUTypedValueRef typedValue)
        {
            Do.SUAttributeDictionaryGetValue(this, key, ref typedValue);
        }

        /// <summary>
        /// Count first, then fill an array of that length; a count of zero gives an empty array.
        /// </summary>
        public string[] GetKeys()
        {
            Do.SUAttributeDictionaryGetNumKeys(this, out var count);
            var array = new SUStringRef[count];
            for (var index = 0; index < count; index++)
                array[index] = SUStringRef.Create();

            // Every key string must exist before the native call fills it, and all of them are
            // released in finally.
            try
            {
                Do.SUAttributeDictionaryGetKeys(this, count, array, out _);
                // The result length is the array length, not the count the call reports back.
                return Array.ConvertAll(array, x => x.ToString());
            }
            finally
            {
                for (var index = 0; index < count; index++)
                    array[index].Release();
            }
        }
    }

    /// <summary>
    /// Two opposite corners of the box, minimum and maximum.
    /// </summary>
    public struct SUBoundingBox3D
    {
        /// <summary>
        /// The bounding-box read on SUEntitiesRef fills both corners at once; the struct holds no
        /// handle and needs no release.
        /// </summary>
        public dvec3 MinPoint { get; set; }
        public dvec3 MaxPoint { get; set; }
    }

    public struct SUCameraRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Position, target and up vector arrive together from one native call, while Direction is
        /// read on its own.
        /// </summary>
        public void GetOrientation(out dvec3 position, out dvec3 target, out dvec3 upVector)
        {
            Do.SUCameraGetOrientation(this, out position, out target, out upVector);
        }

        /// <summary>
        /// Every camera property below is a fresh native read, so it reflects the camera at the
        /// moment of access, not at the time this ref was obtained.
        /// </summary>
        public double PerspectiveFrustrumFov
        {
            get
            {
                Do.SUCameraGetPerspectiveFrustumFOV(this, out var value);
                return value;
            }
        }

        public bool Perspective
        {
            get
            {
                Do.SUCameraGetPerspective(this, out var value);
                return value;
            }
        }

        public bool FovIsHeight
        {
            get
            {
                Do.SUCameraGetFOVIsHeight(this, out var value);
                return value;
            }
        }

        public double AspectRatio
        {
            get
            {
                Do.SUCameraGetAspectRatio(this, out var value);
                return value;
            }
        }

        public dvec3 Direction
        {
            get
            {
                Do.SUCameraGetDirection(this, out var value);
                return value;
            }
        }
    }

    /// <summary>
    /// The four channels are plain bytes rather than a native handle, so copies are independent and
    /// need no release.
    /// </summary>
    public struct SUColor
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public override string ToString()
        {
            // Alpha comes first: A = 255, R = 16, G = 32, B = 48 gives "#FF102030".
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public struct SUComponentDefinitionRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// This conversion only reaches a drawing element; entity members such as Id need a second
        /// conversion through SUDrawingElementRef.
        /// </summary>
        public static implicit operator SUDrawingElementRef(in SUComponentDefinitionRef componentDefinition)
        {
            return Do.SUComponentDefinitionToDrawingElement(componentDefinition);
        }

        public string Name
        {
            get
            {
                var suName = SUStringRef.Create();
                try
                {
                    Do.SUComponentDefinitionGetName(this, ref suName);
                    return suName.ToString();
                }
                finally
                {
                    suName.Release();
                }
            }
        }

        public SUEntitiesRef Entities
        {
            get
            {
                // The entities collection is read here, not created, so there is nothing to
                // release; its faces, groups and instances are listed through SUEntitiesRef.
                Do.SUComponentDefinitionGetEntities(this, out var value);
                return value;
            }
        }

        public SUComponentBehavior Behavior
        {
            get
            {
                Do.SUComponentDefinitionGetBehavior(this, out var value);
                return value;
            }
        }
    }

    public struct SUComponentInstanceRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUDrawingElementRef(SUComponentInstanceRef instance)
        {
            return Do.SUComponentInstanceToDrawingElement(instance);
        }

        /// <summary>
        /// Transform is read from the instance on each call; a group reaches it only after
        /// converting to SUComponentInstanceRef.
        /// </summary>
        public SUTransformation Transform
        {
            get
            {
                Do.SUComponentInstanceGetTransform(this, out var value);
                return value;
            }
        }

        /// <summary>
        /// The definition is read again on every access; the entities inside it are reached through
        /// its Entities property.
        /// </summary>
        public SUComponentDefinitionRef Definition
        {
            get
            {
                Do.SUComponentInstanceGetDefinition(this, out var value);
                return value;
            }
        }
    }

    public struct SUDrawingElementRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// This is the second step of every chain to SUEntityRef for faces, groups, instances and
        /// definitions.
        /// </summary>
        public static implicit operator SUEntityRef(SUDrawingElementRef drawingElement)
        {
            return Do.SUDrawingElementToEntity(drawingElement);
        }

        /// <summary>
        /// Material, layer and hidden state are read from the drawing-element form, so faces,
        /// groups, instances and definitions convert once to reach them.
        /// </summary>
        public SUMaterialRef Material
        {
            get
            {
                Do.SUDrawingElementGetMaterial(this, out var value);
                return value;
            }
        }

        public SULayerRef Layer
        {
            get
            {
                Do.SUDrawingElementGetLayer(this, out var value);
                return value;
            }
        }

        public bool IsHidden
        {
            get
            {
                Do.SUDrawingElementGetHidden(this, out var value);
                return value;
            }
        }
    }

    public struct SUEntitiesRef
    {
        public IntPtr Handle { get; set; }

        public SUBoundingBox3D BoundingBox
        {
            get
            {
                Do.SUEntitiesGetBoundingBox(this, out var result);
                return result;
            }
        }

        /// <summary>
        /// Same count-then-fetch pattern; the returned refs belong to the model and are never
        /// released.
        /// </summary>
        public SUFaceRef[] GetFaces()
        {
            {
                Do.SUEntitiesGetNumFaces(this, out var count);
                var faces = new SUFaceRef[count];
                // The count this call reports back is discarded; the length from the first call
                // alone sets how many faces are returned.
                Do.SUEntitiesGetFaces(this, count, faces, out _);
                return faces;
            }
        }

        /// <summary>
        /// Groups are listed apart from component instances; a group reaches instance members such
        /// as Transform and Definition through its implicit conversion.
        /// </summary>
        public SUGroupRef[] GetGroups()
        {
            {
                Do.SUEntitiesGetNumGroups(this, out var count);
                var groups = new SUGroupRef[count];
                Do.SUEntitiesGetGroups(this, count, groups, out _);
                return groups;
            }
        }

        public SUComponentInstanceRef[] GetInstances()
        {
            {
                Do.SUEntitiesGetNumInstances(this, out var count);
                var instances = new SUComponentInstanceRef[count];
                Do.SUEntitiesGetInstances(this, count, instances, out _);
                return instances;
            }
        }
    }

    public struct SUEntityRef
    {
        public IntPtr Handle { get; set; }

        public int Id
        {
            get
            {
                Do.SUEntityGetID(this, out var value);
                return value;
            }
        }

        /// <summary>
        /// Attribute dictionaries hang off the entity form, so layers, materials, faces and the
        /// other kinds reach them only after converting to SUEntityRef.
        /// </summary>
        public SUAttributeDictionaryRef[] GetAttributeDictionaries()
        {
            {
                Do.SUEntityGetNumAttributeDictionaries(this, out var count);
                var value = new SUAttributeDictionaryRef[count];
                Do.SUEntityGetAttributeDictionaries(this, count, value, out _);
                return value;
            }
        }
    }

    public struct SUFaceRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUDrawingElementRef(in SUFaceRef face)
        {
            return Do.SUFaceToDrawingElement(face);
        }

        public SUMaterialRef BackMaterial
        {
            get
            {
                // BackMaterial is read from the face itself; Material is reached only after
                // converting the face to SUDrawingElementRef.
                Do.SUFaceGetBackMaterial(this, out var value);
                return value;
            }
        }
    }

    public struct SUGroupRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// A group converts to both a component instance and a drawing element, each through a
        /// native call.
        /// </summary>
        public static implicit operator SUComponentInstanceRef(in SUGroupRef group)
        {
            return Do.SUGroupToComponentInstance(group);
        }

        public static implicit operator SUDrawingElementRef(in SUGroupRef group)
        {
            return Do.SUGroupToDrawingElement(group);
        }
    }

    public struct SUImageRepRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Every Create must be paired with Release.
        /// </summary>
        public static SUImageRepRef Create()
        {
            // The new handle comes back through the out parameter, and the caller must keep the
            // returned copy so it can be released later.
            Do.SUImageRepCreate(out var output);
            return output;
        }

        /// <summary>
        /// Passed by ref so that the release can update this copy's handle; other copies are left
        /// unchanged.
        /// </summary>
        public void Release()
        {
            Do.SUImageRepRelease(ref this);
        }

        public (long width, long height) GetPixelDimensions()
        {
            // Width and height come from one native call and are returned as a tuple of longs;
            // nothing is kept between calls.
            Do.SUImageRepGetPixelDimensions(this, out var width, out var height);
            return (width, height);
        }

        /// <summary>
        /// Reads the second output of the data-size call; the byte size is discarded here.
        /// </summary>
        public long GetBitsPerPixel()
        {
            Do.SUImageRepGetDataSize(this, out _, out var result);
            return result;
        }

        public long GetRowPadding()
        {
            Do.SUImageRepGetRowPadding(this, out var value);
            return value;
        }

        /// <summary>
        /// The bytes come back with no size information, so interpreting pixels also needs
        /// GetPixelDimensions, GetBitsPerPixel and GetRowPadding.
        /// </summary>
        public byte[] GetData()
        {
            // The buffer is sized from the reported data size.
            Do.SUImageRepGetDataSize(this, out var size, out _);
            var data = new byte[size];
            // The same size is passed as the buffer length, which matches the array just
            // allocated.
            Do.SUImageRepGetData(this, size, data);
            return data;
        }
    }

    public struct SULayerFolderRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUEntityRef(SULayerFolderRef layerFolder)
        {
            return Do.SULayerFolderToEntity(layerFolder);
        }

        public bool IsVisible
        {
            get
            {
                // Folder visibility is its own read; a layer's IsVisible is read separately, and
                // nothing here combines the two.
                Do.SULayerFolderGetVisibility(this, out var visibility);
                return visibility;
            }
        }

        /// <summary>
        /// Each access reads the count again and allocates a new array, so a loop over Layers or
        /// ChildFolders should keep the result rather than read the property at every step.
        /// </summary>
        public SULayerRef[] Layers
        {
            get
            {
                Do.SULayerFolderGetNumLayers(this, out var count);
                var layers = new SULayerRef[count];
                Do.SULayerFolderGetLayers(this, count, layers, out _);
                return layers;
            }
        }

        public SULayerFolderRef[] ChildFolders
        {
            get
            {
                Do.SULayerFolderGetNumLayerFolders(this, out var count);
                var folders = new SULayerFolderRef[count];
                Do.SULayerFolderGetLayerFolders(this, count, folders, out _);
                return folders;
            }
        }

        public SULayerFolderRef ParentFolder
        {
            get
            {
                Do.SULayerFolderGetParentLayerFolder(this, out var parent);
                return parent;
            }
        }
    }

    public struct SULayerRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUEntityRef(SULayerRef layer)
        {
            return Do.SULayerToEntity(layer);
        }

        public string Name
        {
            get
            {
                var suName = SUStringRef.Create();
                try
                {
                    Do.SULayerGetName(this, ref suName);
                    return suName.ToString();
                }
                finally
                {
                    suName.Release();
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                Do.SULayerGetVisibility(this, out var visibility);
                return visibility;
            }
        }

        /// <summary>
        /// Layers and folders both expose a parent folder, so a walk can climb from a layer or
        /// descend from a folder through ChildFolders.
        /// </summary>
        public SULayerFolderRef ParentFolder
        {
            get
            {
                Do.SULayerGetParentLayerFolder(this, out var parent);
                return parent;
            }
        }
    }

    public struct SUMaterialRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUEntityRef(in SUMaterialRef material)
        {
            return Do.SUMaterialToEntity(material);
        }

        public string Name
        {
            get
            {
                var suName = SUStringRef.Create();
                try
                {
                    Do.SUMaterialGetName(this, ref suName);
                    return suName.ToString();
                }
                finally
                {
                    suName.Release();
                }
            }
        }

        public gvec4<byte> Color
        {
            get
            {
                Do.SUMaterialGetColor(this, out var color);
                // Returned in R, G, B, A order, unlike the ARGB order of SUColor.ToString.
                return new gvec4<byte>(color.R, color.G, color.B, color.A);
            }
        }

        public SUTextureRef Texture
        {
            get
            {
                Do.SUMaterialGetTexture(this, out var value);
                return value;
            }
        }

        public double Opacity
        {
            get
            {
                // Opacity and UseOpacity are separate reads, and nothing here applies one to the
                // other.
                Do.SUMaterialGetOpacity(this, out var value);
                return value;
            }
        }

        public bool UseOpacity
        {
            get
            {
                Do.SUMaterialGetUseOpacity(this, out var value);
                return value;
            }
        }

        public SUMaterialType MaterialType
        {
            get
            {
                Do.SUMaterialGetType(this, out var value);
                return value;
            }
        }
    }

    public struct SUMeshHelperRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// The helper triangulates the face and must be released after use.
        /// </summary>
        public static SUMeshHelperRef Create(SUFaceRef face)
        {
            // All the array reads below work on this helper's triangulation, so they belong
            // between Create and Release on the same ref.
            Do.SUMeshHelperCreate(out var value, face);
            return value;
        }

        public void Release()
        {
            Do.SUMeshHelperRelease(ref this);
        }

        public dvec3[] GetVertices()
        {
            // The vertex count is read first, and the same value is passed to the fill call, so
            // the array is exactly that long.
            Do.SUMeshHelperGetNumVertices(this, out var count);
            var vertices = new dvec3[count];
            Do.SUMeshHelperGetVertices(this, count, vertices, out _);
            return vertices;
        }

        public long[] GetVertexIndices()
        {
            // Three indices per triangle, so 4 triangles give 12 indices, each pointing into
            // GetVertices.
            Do.SUMeshHelperGetNumTriangles(this, out var count);
            // The capacity passed to the fill call is the same count * 3 used to size the array.
            var indices = new long[count * 3];
            Do.SUMeshHelperGetVertexIndices(this, count * 3, indices, out _);
            return indices;
        }

        public dvec3[] GetNormals()
        {
            // Normals and both UV arrays share the vertex count, so they line up index by index
            // with GetVertices.
            Do.SUMeshHelperGetNumVertices(this, out var count);
            var normals = new dvec3[count];
            Do.SUMeshHelperGetNormals(this, count, normals, out _);
            return normals;
        }

        public dvec3[] GetFrontUvs()
        {
            Do.SUMeshHelperGetNumVertices(this, out var count);
            var uvs = new dvec3[count];
            // The third component holds q rather than a z coordinate.
            Do.SUMeshHelperGetFrontSTQCoords(this, count, uvs, out _);
            return uvs;
        }

        public dvec3[] GetBackUvs()
        {
            Do.SUMeshHelperGetNumVertices(this, out var count);
            var uvs = new dvec3[count];
            Do.SUMeshHelperGetBackSTQCoords(this, count, uvs, out _);
            return uvs;
        }
    }
}
