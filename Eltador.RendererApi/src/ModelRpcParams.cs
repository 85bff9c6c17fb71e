/*
 * Converts managed model data into flat parameter structs for native code. ModelRpcParams copies
 * RPC settings into fixed-size float and byte arrays through a static factory.
 * ModelGeometryParams.Allocate pins each present geometry array with a GCHandle and stores its
 * address and element count. It also hands back a callback that frees every handle it pinned. The
 * caller must run that callback only after native code has finished with the pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using GlmSharp;

namespace Eltador.RendererApi
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct ModelRpcParams
    {
        /// <summary>
        /// Byte capacities of the two fixed arrays below; as UTF-16 text, 520 bytes hold 260 code
        /// units.
        /// </summary>
        const int c_pcc_limitReplacedContentFilenameBufferSize = 520;
        const int c_pcc_limitRpcGuidSize  = 50;

        /// <summary>
        /// Each ByValArray is marshaled inline with SizeConst elements, in the sequential order
        /// fixed by Pack=4.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[]   BbSize;
        public float     HeightInFeet;
        public RpcPlacementFlags PlacementFlags;
        public UInt64    FamilyClass;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = c_pcc_limitReplacedContentFilenameBufferSize)]
        public byte[]    ReplacedContentFilename;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = c_pcc_limitRpcGuidSize)]
        public byte[]    RpcGuid; // ASCII

        /// <summary>
        /// Builds the struct field by field from the managed RPC data; both strings are encoded
        /// into fixed-size byte buffers by MarshalExtensions.Marshal, using the capacities above.
        /// </summary>
        public static ModelRpcParams FromRpcData(DataModel.RpcData args_managed)
        {
           var res = new ModelRpcParams();
           res.BbSize                   = args_managed.BbSize.ToArray();
           res.HeightInFeet             = args_managed.HeightInFeet;
           // Only FIT_AABB can be set here: true yields that flag, and false yields no flags at
           // all.
           res.PlacementFlags           = args_managed.FitAabb ? RpcPlacementFlags.FIT_AABB : 0;
           // The filename is encoded as UTF-16 bytes but the GUID as ASCII, so the two buffers use
           // different encodings.
           res.ReplacedContentFilename  = MarshalExtensions.Marshal(args_managed.ReplacedContentFilename, Encoding.Unicode, c_pcc_limitReplacedContentFilenameBufferSize);
           res.RpcGuid                  = MarshalExtensions.Marshal(args_managed.Guid, Encoding.ASCII, c_pcc_limitRpcGuidSize);
           res.FamilyClass              = (UInt64) args_managed.FamilyClass;
           return res;
        }
    }

    [Serializable]
    public struct ModelGeometryParams
    {
        public IntPtr   VertexBuffer;
        public UInt64   VertexBufferSize;
        public IntPtr   UvBuffer;
        public UInt64   UvBufferSize;
        public IntPtr   UvBacksidesBuffer;
        public UInt64   UvBacksidesBufferSize;
        public IntPtr   NormalBuffer;
        public UInt64   NormalBufferSize;
        public IntPtr   IndexBuffer;
        public UInt64   IndexBufferSize;
        public IntPtr   MaterialIndexBuffer;
        public UInt64   MaterialIndexBufferSize;
        public IntPtr   DecalParamsBuffer;
        public UInt64   DecalParamsBufferSize;
        public UInt64   FamilyClass; // FamilyClass.Type
        public BillboardType BillboardFlags;

        /// <summary>
        /// The sizes written below are element counts taken from Count, not byte lengths. If
        /// BacksideUvs, Normals, IndexCollectors or Decals is null, that pointer stays IntPtr.Zero
        /// and its size stays 0, because the struct starts from defaults.
        /// </summary>
        public static ModelGeometryParams Allocate(DataModel.ModelData args_managed, out Action free_resources_f)
        {
            var res = new ModelGeometryParams();
            var pinned_obj_by_buffer = new List<GCHandle>();

            // Vertex
            if (args_managed.Vertices != null)
            {   res.VertexBufferSize                = (UInt64) args_managed.Vertices.Count;
                var vh                              = GCHandle.Alloc(args_managed.Vertices.ToArray(), GCHandleType.Pinned);
                res.VertexBuffer                    = vh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(vh); 
            }

            // UVs
            if (args_managed.Uvs != null)
            {   res.UvBufferSize                    = (UInt64) args_managed.Uvs.Count;
                var uh                              = GCHandle.Alloc(args_managed.Uvs.ToArray(), GCHandleType.Pinned);
                res.UvBuffer                        = uh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(uh);
            }
            else
            {   res.UvBufferSize                    = (UInt64) args_managed.Vertices.Count;
                // Without UVs, a zero-filled vec2 array with one entry per vertex is pinned
                // instead, so the UV pointer is always set; this branch reads Vertices.Count and
                // so needs Vertices to be non-null.
                var uh                              = GCHandle.Alloc(new vec2[args_managed.Vertices.Count], GCHandleType.Pinned);
                res.UvBuffer                        = uh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(uh); 
            }

            if (args_managed.BacksideUvs != null)
            {   res.UvBacksidesBufferSize           = (UInt64) args_managed.BacksideUvs.Count;
                var uh                              = GCHandle.Alloc(args_managed.BacksideUvs.ToArray(), GCHandleType.Pinned);
                res.UvBacksidesBuffer               = uh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(uh);
            }

            // Normals
            if (args_managed.Normals != null)
            {   res.NormalBufferSize                = (UInt64) args_managed.Normals.Count;
                var nh                              = GCHandle.Alloc(args_managed.Normals.ToArray(), GCHandleType.Pinned);
                res.NormalBuffer                    = nh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(nh);
            }

            // Indices (complex data structure)
            if (args_managed.IndexCollectors != null)
            {
                // Flattens all collectors into one index array and records where each collector's
                // run starts. Example: collectors with 3 and 6 indices give FirstIndex 0 and 3 and
                // IndexCount 3 and 6, for an index buffer of 9 and a material index buffer of 2.
                var ics = new IndexCollectorDataParams[args_managed.IndexCollectors.Count];
                var ids = new List<int>();

                for (int ic_idx = 0; ic_idx < args_managed.IndexCollectors.Count; ic_idx++)
                {   ics[ic_idx].MaterialId          = args_managed.IndexCollectors[ic_idx].MaterialId;
                    ics[ic_idx].BacksideMaterialId  = args_managed.IndexCollectors[ic_idx].BacksideMaterialId;
                    // FirstIndex must be read before AddRange, while ids.Count still excludes this
                    // collector's indices.
                    ics[ic_idx].FirstIndex          = ids.Count;
                    ics[ic_idx].IndexCount          = args_managed.IndexCollectors[ic_idx].Indices.Count;
                    ids.AddRange(args_managed.IndexCollectors[ic_idx].Indices); 
                }

                res.IndexBufferSize                 = (UInt64) ids.Count;
                var ih                              = GCHandle.Alloc(ids.ToArray(), GCHandleType.Pinned);
                res.IndexBuffer                     = ih.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(ih);

                res.MaterialIndexBufferSize         = (UInt64) args_managed.IndexCollectors.Count;
                var mh                              = GCHandle.Alloc(ics, GCHandleType.Pinned);
                res.MaterialIndexBuffer             = mh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(mh);
            }

            if (args_managed.Decals != null)
            {   res.DecalParamsBufferSize           = (UInt64) args_managed.Decals.Count;
                // Each decal is first converted with DecalDataParams.FromDecal, and the resulting
                // array is what gets pinned.
                var dh                              = GCHandle.Alloc(args_managed.Decals.Select(_p => DecalDataParams.FromDecal(_p)).ToArray(), GCHandleType.Pinned);
                res.DecalParamsBuffer               = dh.AddrOfPinnedObject();
                pinned_obj_by_buffer.Add(dh);
            }

            res.FamilyClass    = (UInt64) args_managed.FamilyClass;
            res.BillboardFlags = args_managed.BillboardFlags;

            // The closure frees every handle collected above, which unpins the arrays; the stored
            // pointers stay usable only until it runs.
            free_resources_f = () => { pinned_obj_by_buffer.ForEach (_p => _p.Free()); };
            return res;
        }
    }
}
