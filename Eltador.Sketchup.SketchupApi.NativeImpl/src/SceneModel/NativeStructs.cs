/*
 * Wraps the SketchUp C API through P/Invoke, using structs whose only field is a native handle, so
 * each struct can be passed by value, by ref or as out straight to the native functions. Reading
 * starts with Model.FromFile, then the model yields entities, materials, component definitions and
 * a layer. Faces lead to MeshHelper for triangulated geometry, and Texture reads its file name
 * through a temporary SketchUpString. Array getters make two calls: they ask the native side for a
 * count, allocate a managed array of that size, then pass it to be filled. Only GetVersion,
 * GetStatistics and FromFile throw on a nonzero result code; the other wrappers store the code and
 * never check it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using GlmSharp;

using SUResult = SceneModel.ResultCode;

namespace SceneModel
{
    /// <summary>
    /// Holds nothing but the native model handle, so the struct has the same layout as a pointer
    /// and can be marshalled in place of the native model reference.
    /// </summary>
    public struct Model
    {
        /// <summary>
        /// Zero in a default-constructed Model; FromFile fills it through the out parameter of the
        /// native create call.
        /// </summary>
        private IntPtr model;

        /// <summary>
        /// Declaring the out parameter as Model lets the native function write the new handle
        /// directly into the struct's single field.
        /// </summary>
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelCreateFromFile")]
        private static extern SUResult SUModelCreateFromFile_Native(out Model model, string filename);

        /// <summary>
        /// Passed by ref so the native call can write back to the handle field of the copy it
        /// receives.
        /// </summary>
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelRelease")]
        private static extern SUResult SUModelRelease_Native(ref Model model);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetEntities")]
        private static extern SUResult SUModelGetEntities_Native(Model model, out Entities entities);

        // Number of Materials
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetNumMaterials")]
        private static extern SUResult SUModelGetNumMaterials_Native(Model model, out long material_count);

        // Materials
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetMaterials")]
        private static extern SUResult SUModelGetMaterials_Native(Model model, long materials_max, [Out] Material[] materials, out long materials_retrievedCount);

        // Number of Component Definitions
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetNumComponentDefinitions")]
        private static extern SUResult SUModelGetNumComponentDefinitions_Native(Model model, out long definition_count);

        // Component Definitions
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetComponentDefinitions")]
        private static extern SUResult SUModelGetComponentDefinitions_Native(Model model, long definitions_max, [Out] ComponentDefinition2[] definitions, out long definitions_retrievedCount);

        // Number of Group Definitions
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetNumGroupDefinitions")]
        private static extern SUResult SUModelGetNumGroupDefinitions_Native(Model model, out long definition_count);

        // Group Definitions
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetGroupDefinitions")]
        private static extern SUResult SUModelGetGroupDefinitions_Native(Model model, long definitions_max, [Out] ComponentDefinition2[] definitions, out long definitions_retrievedCount);

        //Layers
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetLayers")]
        private static extern SUResult SUModelGetLayers_Native(Model model, long layers_max, [Out] Layer2[] layers, out long layers_retrievedCount);

        /// <summary>
        /// Three separate out integers hold the version parts, which GetVersion packs into a tuple.
        /// </summary>
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetVersion")]
        private static extern SUResult SUModelGetVersion_Native(Model model, out int major, out int minor, out int patch);

        /// <summary>
        /// The native side fills an array the caller supplies, so the managed caller sets the
        /// array's length.
        /// </summary>
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUModelGetStatistics")]
        private static extern SUResult SUModelGetStatistics_Native(Model model, [Out] int[] statistics);


        public IntPtr Handle { get { return model; } set { model = value; } }

        /// <summary>
        /// Any nonzero result code throws. The tuple holds major, minor and then the value of the
        /// native patch parameter, which is stored in the local named build.
        /// </summary>
        public Tuple<int, int, int> GetVersion()
        {
            SUResult res = SUModelGetVersion_Native(this, out int major, out int minor, out int build);
            if(res != 0)
                 throw new Exception("Error. Result code = " + res);
            return Tuple.Create(major, minor, build);
        }

        public int[] GetStatistics()
        {
            // The buffer always has eight entries, and the native call receives no length, so the
            // array size is the only bound on what it writes.
            int[] stats = new int [8];
            SUResult res = SUModelGetStatistics_Native(this, stats);
            if (res != 0)
                throw new Exception("Error. Result code = " + res);
            return stats;
        }

        
        /// <summary>
        /// Throws with both the file name and the result code in the message when loading fails; on
        /// success it returns the struct the native call filled.
        /// </summary>
        public static Model FromFile(string filename)
        {
            SUResult res = SUModelCreateFromFile_Native(out var model, filename);
            if (res != 0)
                throw new Exception("Error creating Model " + filename + ": " + res);
            return model;
        }

        /// <summary>
        /// Because this is a struct, ref this hands over only the copy the method is called on, and
        /// other copies of the same Model keep their own handle values. The result code is ignored.
        /// </summary>
        public void Release()
        {
            SUResult res = SUModelRelease_Native(ref this);
        }

        /// <summary>
        /// The result code is not checked, so the caller gets whatever the native call left in the
        /// out parameter.
        /// </summary>
        public Entities GetEntities()
        {
            var res = SUModelGetEntities_Native(this, out var entities);
            return entities;
        }

        // Get all materials of the model
        // Every material is given as a Material
        public Material[] GetMaterials()
        {
            // The count from the first call is used both as the array length and as the maximum
            // passed to the fill call.
            long materialCount;
            var res = SUModelGetNumMaterials_Native(this, out materialCount);

            //Allocate object Space
            Material[] materials = new Material[materialCount];
            // materialsReceived is never read, and the whole allocated array is returned. Any slot
            // the native call did not fill keeps the default Material value.
            long materialsReceived;
            var res2 = SUModelGetMaterials_Native(this, materialCount, materials, out materialsReceived);

            return materials;
        }

        /// <summary>
        /// Uses the same count-then-fill pattern as GetMaterials. Group definitions have an import
        /// above but no wrapper method here.
        /// </summary>
        public ComponentDefinition2[] GetComponentDefinitions()
        {
            long definitionCount;
            var res = SUModelGetNumComponentDefinitions_Native(this, out definitionCount);

            //Allocate object Space
            ComponentDefinition2[] arrDefinitions = new ComponentDefinition2[definitionCount];
            // count is not compared with definitionCount, so the returned array always has the
            // length reported by the first call.
            long count;
            var res2 = SUModelGetComponentDefinitions_Native(this, definitionCount, arrDefinitions, out count);

            return arrDefinitions;
        }

        /// <summary>
        /// Asks for at most one layer. If the model returns none, arrLayers[0] stays at the default
        /// Layer2 value and is still returned.
        /// </summary>
        public Layer2 GetFirstLayer()
        {
            Layer2[] arrLayers = new Layer2[1];
            long count;
            var res2 = SUModelGetLayers_Native(this, 1, arrLayers, out count);
            return arrLayers[0];
        }

        
        
    }



    /// <summary>
    /// A managed view of a native string object. Text is read out by ToString, and the object is
    /// given back through Release.
    /// </summary>
    public struct SketchUpString
    {
        private IntPtr mest;

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUStringCreate")]
        private static extern SUResult SUStringCreate_Native(out SketchUpString sh);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUStringRelease")]
        private static extern SUResult SUStringRelease_Native(ref SketchUpString str);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUStringGetUTF16Length")]
        private static extern SUResult SUStringGetUTF16Length_Native(SketchUpString str, out long length);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, CharSet =CharSet.Unicode, EntryPoint = "SUStringGetUTF16")]
        private static extern SUResult SUStringGetUTF16_Native(SketchUpString str, long length, [Out] char[] utf16, out long utf16_retrievedLength);

        public IntPtr Handle { get { return mest; } set { mest = value; } }

        /// <summary>
        /// Returns a new, empty native string that native getters such as the texture file-name
        /// call can write into. The result code is ignored.
        /// </summary>
        public static SketchUpString Create()
        {
            var res = SUStringCreate_Native(out var str);
            return str;
        }

        /// <summary>
        /// Uses ref this for the same reason as Model.Release, so only this copy's handle can be
        /// changed by the native call.
        /// </summary>
        public void Release()
        {
            var res = SUStringRelease_Native(ref this);
        }
        /// <summary>
        /// A zero handle returns "" without calling the native side. Otherwise the first call gets
        /// the length and the second copies the text into a managed buffer.
        /// </summary>
        public override string ToString()
        {
            if (Handle == IntPtr.Zero)
                return "";
            var res = SUStringGetUTF16Length_Native(this, out var length);
            // The length is in UTF-16 code units, matching char, so the buffer holds the text
            // plus the terminator; a length of zero yields an empty string.
            char[] text = new char[length + 1];
            // The capacity passed is length + 1. For example, a length of 5 gives a 6-char buffer
            // with 6 passed as the maximum, and the string is built from the first 5 chars.
            var res2 = SUStringGetUTF16_Native(this, length + 1, text, out var retrievedLength);
            // Uses the length from the first call rather than retrievedLength, and casts it to int
            // for the string constructor.
            return new string(text, 0, (int)length);
        }

    }

    /// <summary>
    /// Wraps a native texture handle. Its getters read dimensions, the alpha flag and the file
    /// name, and it converts implicitly to Entity.
    /// </summary>
    public struct Texture
    {
        private IntPtr textureRef;

        /// <summary>
        /// Unlike the other imports, this function returns the Entity struct itself, not a result
        /// code.
        /// </summary>
        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUTextureToEntity")]
        private static extern Entity SUTextureToEntity_Native(Texture texture);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUTextureGetDimensions")]
        private static extern SUResult SUTextureGetDimensions_Native(Texture texture, out long width, out long height, out double s_scale, out double t_scale);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUTextureWriteToFile")]
        private static extern SUResult SUTextureWriteToFile_Native(Texture texture, string filename);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUTextureGetFileName")]
        private static extern SUResult SUTextureGetFileName_Native(Texture texture, ref SketchUpString name);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUTextureGetUseAlphaChannel")]
        private static extern SUResult SUTextureGetUseAlphaChannel_Native(Texture texture, out bool use_alpha_channel);

        public IntPtr Handle { get { return textureRef; } set { textureRef = value; } }

        /// <summary>
        /// Lets a Texture be used wherever an Entity is expected; the conversion is done by the
        /// native call.
        /// </summary>
        public static implicit operator Entity(Texture texture)
        {
            return SUTextureToEntity_Native(texture);
        }

        /// <summary>
        /// The width and height come back in long out parameters and the scales in doubles. The
        /// result code is discarded, so on failure the outputs hold whatever the native side wrote.
        /// </summary>
        public void GetDimensions(out long width, out long height, out double s_scale, out double t_scale)
        {
            var res = SUTextureGetDimensions_Native(this, out width, out height, out s_scale, out t_scale);
        }


        public void WriteToFile(string filename)
        {
            var res = SUTextureWriteToFile_Native(this, filename);
        }

        public string FileName
        {
            get
            {
                // The native getter needs an existing string object to write into, so one is
                // created first.
                SketchUpString name = SketchUpString.Create();
                try
                {
                    var res = SUTextureGetFileName_Native(this, ref name);
                    // The return value is built before the finally block runs, so the text is
                    // copied out before the native string is released. The release also runs if
                    // ToString throws.
                    return name.ToString();
                }
                finally
                {
                    name.Release();
                }
            }
        }

        public bool UseAlphaChannel
        {
            get
            {
                // A failed call is not detected, so the flag returned is whatever the native side
                // wrote.
                var res = SUTextureGetUseAlphaChannel_Native(this, out var use_alpha_channel);
                return use_alpha_channel;
            }
        }
        

    }


    

    /// <summary>
    /// Builds a triangulated mesh of one face on the native side. Its arrays are read per vertex or
    /// per triangle, and the helper is given back through Release.
    /// </summary>
    public struct MeshHelper
    {
        private IntPtr helperRef;

       [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperCreate")]
        private static extern SUResult SUMeshHelperCreate_Native(out MeshHelper mesh, Face2 face);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperRelease")]
        private static extern SUResult SUMeshHelperRelease_Native(ref MeshHelper mesh);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetNumTriangles")]
        private static extern SUResult SUMeshHelperGetNumTriangles_Native(MeshHelper mesh, out long triangle_count);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetNumVertices")]
        private static extern SUResult SUMeshHelperGetNumVertices_Native(MeshHelper mesh, out long vertex_count);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetVertexIndices")]
        private static extern SUResult SUMeshHelperGetVertexIndices_Native(MeshHelper mesh, long vertex_indices_size, [Out] long[] vertex_indices, out long vertex_indices_retrievedSize);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetVertices")]
        private static extern SUResult SUMeshHelperGetVertices_Native(MeshHelper mesh, long vertices_size, [Out] dvec3[] vertices, out long vertices_retrievedSize);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetFrontSTQCoords")]
        private static extern SUResult SUMeshHelperGetFrontSTQCoords_Native(MeshHelper mesh, long stq_size, [Out] dvec3[] stq_coords, out long stq_coords_retrievedSize);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetBackSTQCoords")]
        private static extern SUResult SUMeshHelperGetBackSTQCoords_Native(MeshHelper mesh, long stq_size, [Out] dvec3[] stq_coords, out long stq_coords_retrievedSize);

        [DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SUMeshHelperGetNormals")]
        private static extern SUResult SUMeshHelperGetNormals_Native(MeshHelper mesh, long normals_size, [Out] dvec3[] normals, out long normals_retrievedSize);

        public IntPtr Handle { get { return helperRef; } set { helperRef = value; } }

        /// <summary>
        /// The Face2 is passed by value as its handle. The result code is ignored, so a failed
        /// create returns whatever the native side wrote to mesh.
        /// </summary>
        public static MeshHelper FromFace(Face2 face)
        {
            SUResult res = SUMeshHelperCreate_Native(out var mesh, face);
            return mesh;
        }

        public void Release()
        {
            SUResult res = SUMeshHelperRelease_Native(ref this);
        }

        /// <summary>
        /// The vertex count sizes the array and is also passed as its capacity.
        /// </summary>
        public dvec3[] GetVertices()
        {
            SUResult res = SUMeshHelperGetNumVertices_Native(this, out long count);
            dvec3[] verts = new dvec3[count];
            long size;
            SUResult res2 = SUMeshHelperGetVertices_Native(this, count, verts, out size);
            return verts;
        }

        /// <summary>
        /// Each triangle has three vertex indices, so 4 triangles give a 12-entry array. Each
        /// consecutive triple of indices points into the array returned by GetVertices.
        /// </summary>
        public long[] GetTriangleIndices()
        {
            SUResult res = SUMeshHelperGetNumTriangles_Native(this, out long arrSize);
            long numIndices = arrSize * 3;
            long[] indices = new long[numIndices];
            long size;
            SUResult res2 = SUMeshHelperGetVertexIndices_Native(this, numIndices, indices, out size);
            return indices;
        }


        /// <summary>
        /// Normals are sized by the vertex count, not the triangle count, so there is one normal
        /// for each entry of GetVertices.
        /// </summary>
        public dvec3[] GetNormals()
        {
            SUResult res = SUMeshHelperGetNumVertices_Native(this, out long count);
            dvec3[] normals = new dvec3[count];
            SUResult res2 = SUMeshHelperGetNormals_Native(this, count, normals, out long size);
            return normals;
        }

        /// <summary>
        /// STQ coordinates are also per vertex. Each dvec3 holds the s, t and q values, one for
        /// each vertex in the same order as GetVertices.
        /// </summary>
        public dvec3[] GetFrontStqCoords()
        {
            SUResult res = SUMeshHelperGetNumVertices_Native(this, out long count);
            dvec3[] coords = new dvec3[count];
            SUResult res2 = SUMeshHelperGetFrontSTQCoords_Native(this, count, coords, out long size);
            return coords;
        }

        /// <summary>
        /// Matches GetFrontStqCoords but reads the coordinates for the back side of the face.
        /// </summary>
        public dvec3[] GetBackStqCoords()
        {
            SUResult res = SUMeshHelperGetNumVertices_Native(this, out long count);
            dvec3[] coords = new dvec3[count];
            SUResult res2 = SUMeshHelperGetBackSTQCoords_Native(this, count, coords, out long size);
            return coords;
        }

    }
}
