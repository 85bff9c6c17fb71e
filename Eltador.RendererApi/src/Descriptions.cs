/*
 * Packs managed geometry and render settings into fixed-layout structs that can be passed across
 * an interop boundary. The two Allocate methods copy each input list to an array, pin it with a
 * GCHandle and store the pinned address and element count in the returned struct. They also return
 * an Action that frees every handle. The stored pointers stay valid only until that action runs,
 * so the caller must keep the struct's data in use only before invoking it, and then invoke it
 * once. The remaining types are plain parameter blocks and enums whose member order and values
 * make up the data layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.RendererApi
{
	/// <summary>
	/// With sequential layout the field order below is the wire order, so reordering or inserting
	/// fields changes what the receiving side reads.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct ModelGeometryParamsExtended
	{
		/// <summary>
		/// Address of a pinned array of VertexAttributeBufferDescription entries.
		/// NumberOfVertexAttributes gives its length.
		/// </summary>
		public IntPtr VertexAttributes;

		public ulong NumberOfVertexAttributes;

		public IntPtr IndexBuffer;

		/// <summary>
		/// Counts int indices, not bytes. It is set from the concatenated index list's Count.
		/// </summary>
		public ulong IndexBufferSize;

		/// <summary>
		/// Address of a pinned MaterialIndexGroup array. Each group selects a slice of IndexBuffer,
		/// and MaterialIndexBufferSize is the number of groups.
		/// </summary>
		public IntPtr MaterialIndexBuffer;

		public ulong MaterialIndexBufferSize;

		/// <summary>
		/// Stays 0 when the source gives no LodBias.
		/// </summary>
		public float LodBias;

		/// <summary>
		/// Embedded by value rather than by pointer. It keeps its default (zero pointer, zero
		/// count) unless both physics vertices and indices are supplied.
		/// </summary>
		public VertexAttributeBufferDescription PhysModelVertices;

		public IntPtr PhysModelIndexBuffer;

		public ulong PhysModelIndexBufferSize;

		/// <summary>
		/// Private, but it still takes part in the layout. Only Allocate sets it, and only together
		/// with the physics buffers.
		/// </summary>
		private PhysModelType PhysModelType;

		public IntPtr DecalParamsBuffer;

		public ulong DecalParamsBufferSize;

		public ulong FamilyClass;

		public BillboardType BillboardFlags;

		/// <summary>
		/// Builds the struct in several steps. It pins each vertex attribute present, always adds
		/// front and back UV entries, and flattens the index collectors into one index buffer plus
		/// material groups. It then adds physics and decal buffers when present and copies the
		/// scalar settings. Every pinned handle goes into one list that the returned action frees.
		/// </summary>
		public static ModelGeometryParamsExtended Allocate(ExtendedModelData modelGeometry, out Action marshalingDeallocations)
		{
			// The lambda captures this list rather than a snapshot, so handles added after the
			// action is assigned are freed too.
			var deallocationList = new List<GCHandle>();
			marshalingDeallocations = () =>
			{
				foreach (var gcHandle in deallocationList)
				{
					// A GCHandle can be freed only once, so the action is meant to run exactly
					// once.
					gcHandle.Free();
				}
			};
			var result = new ModelGeometryParamsExtended();

			// Entries are added in a fixed order. POSITION, NORMAL, TANGENT and
			// ANIM_VEGETATION_COLOR are optional; UVS_FRONT and UVS_BACK are always present. That
			// gives between two and six entries.
			var markershalledVertexAttributes = new List<VertexAttributeBufferDescription>();
			if (modelGeometry.Vertices != null)
			{
				// ToArray makes a separate array, so later changes to the source list don't affect
				// the pinned data.
				var vertexBufferHandle = GCHandle.Alloc(modelGeometry.Vertices.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(vertexBufferHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = vertexBufferHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC3_SFLOAT_32,
					AttributeType = VertexAttributeType.POSITION,
					NumberOfVertices = (uint) modelGeometry.Vertices.Count
				});
			}

			if (modelGeometry.Normals != null)
			{
				var normalsBufferHandle = GCHandle.Alloc(modelGeometry.Normals.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(normalsBufferHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = normalsBufferHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC3_SFLOAT_32,
					AttributeType = VertexAttributeType.NORMAL,
					NumberOfVertices = (uint) modelGeometry.Normals.Count
				});
			}

			if (modelGeometry.Uvs != null)
			{
				var uvsBufferHandle = GCHandle.Alloc(modelGeometry.Uvs.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(uvsBufferHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = uvsBufferHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC2_SFLOAT_32,
					AttributeType = VertexAttributeType.UVS_FRONT,
					NumberOfVertices = (uint) modelGeometry.Uvs.Count
				});
			}
			else
			{
				// With no UVs, the front UVs come from each vertex's x and y. For example, vertex
				// (2, 3, 5) gets UV (2, 3). This branch needs Vertices to be set.
				var fakeUvsBufferHandle = GCHandle.Alloc(modelGeometry.Vertices.Select(v => v.xy).ToArray(), GCHandleType.Pinned);
				deallocationList.Add(fakeUvsBufferHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = fakeUvsBufferHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC2_SFLOAT_32,
					AttributeType = VertexAttributeType.UVS_FRONT,
					NumberOfVertices = (uint) modelGeometry.Vertices.Count
				});
			}

			if (modelGeometry.BacksideUvs != null)
			{
				var bsUvsBufferHandle = GCHandle.Alloc(modelGeometry.BacksideUvs.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(bsUvsBufferHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = bsUvsBufferHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC2_SFLOAT_32,
					AttributeType = VertexAttributeType.UVS_BACK,
					NumberOfVertices = (uint) modelGeometry.BacksideUvs.Count
				});
			}
			else
			{
				// A UVS_BACK entry with a zero pointer and zero count. This keeps the attribute
				// present in the list even when there are no backside UVs.
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					DataType = VertexDataType.VEC2_SFLOAT_32,
					AttributeType = VertexAttributeType.UVS_BACK
				});
			}

			if (modelGeometry.AnimationVegetationColor != null)
			{
				var vertexColorsHandle = GCHandle.Alloc(modelGeometry.AnimationVegetationColor.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(vertexColorsHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = vertexColorsHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC4_SFLOAT_32,
					AttributeType = VertexAttributeType.ANIM_VEGETATION_COLOR,
					NumberOfVertices = (uint) modelGeometry.AnimationVegetationColor.Count
				});
			}

			if (modelGeometry.Tangents != null)
			{
				var tangentsHandle = GCHandle.Alloc(modelGeometry.Tangents.ToArray(), GCHandleType.Pinned);
				deallocationList.Add(tangentsHandle);
				markershalledVertexAttributes.Add(new VertexAttributeBufferDescription()
				{
					VertexBuffer = tangentsHandle.AddrOfPinnedObject(),
					DataType = VertexDataType.VEC3_SFLOAT_32,
					AttributeType = VertexAttributeType.TANGENT,
					NumberOfVertices = (uint) modelGeometry.Tangents.Count,
				});
			}

			// The description array itself must also be pinned, because the struct holds only its
			// address.
			var markershalledVertexAttributesHandle = GCHandle.Alloc(markershalledVertexAttributes.ToArray(), GCHandleType.Pinned);
			result.VertexAttributes = markershalledVertexAttributesHandle.AddrOfPinnedObject();
			result.NumberOfVertexAttributes = (uint) markershalledVertexAttributes.Count();
			deallocationList.Add(markershalledVertexAttributesHandle);

			// Collectors are concatenated in order. For example, collectors with 6 and 3 indices
			// give groups (StartIndex 0, NumIndices 6) and (StartIndex 6, NumIndices 3) over a
			// 9-element buffer. StartIndex is read before AddRange, which is why it points at the
			// slice's first element.
			if (modelGeometry.IndexCollectors != null)
			{
				var materialIndexGroups = new List<MaterialIndexGroup>();
				var indexBuffer = new List<int>();
				for (var i = 0; i < modelGeometry.IndexCollectors.Count; i++)
				{
					var collector = modelGeometry.IndexCollectors[i];
					materialIndexGroups.Add(new MaterialIndexGroup
					{
						VisibleLODStart = collector.LodStart ?? 0,
						VisibleLODEnd = collector.LodEnd ?? uint.MaxValue,
						FrontFaceMaterialID = (uint) collector.MaterialId,
						BackFaceMaterialID = (uint) collector.BacksideMaterialId,
						StartIndex = (uint) indexBuffer.Count,
						NumIndices = (uint) collector.Indices.Count,
					});
					indexBuffer.AddRange(collector.Indices);
				}

				// When IndexCollectors is null, both index pointers stay zero and both sizes stay
				// 0.
				result.IndexBufferSize = (uint) indexBuffer.Count;
				var indicesBufferHandle = GCHandle.Alloc(indexBuffer.ToArray(), GCHandleType.Pinned);
				result.IndexBuffer = indicesBufferHandle.AddrOfPinnedObject();
				deallocationList.Add(indicesBufferHandle);

				result.MaterialIndexBufferSize = (uint) materialIndexGroups.Count;
				var materialIndexBufferHandle = GCHandle.Alloc(materialIndexGroups.ToArray(), GCHandleType.Pinned);
				result.MaterialIndexBuffer = materialIndexBufferHandle.AddrOfPinnedObject();
				deallocationList.Add(materialIndexBufferHandle);
			}

			if (modelGeometry.LodBias.HasValue)
			{
				result.LodBias = modelGeometry.LodBias.Value;
			}

			// Physics data is attached only when both vertices and indices exist. Otherwise
			// PhysModelType keeps its default, ORIGINAL_MODEL, the enum's zero value.
			if (modelGeometry.PhysModelVertices != null)
			{
				if (modelGeometry.PhysModelIndices != null)
				{
					var physModelBufferHandle = GCHandle.Alloc(modelGeometry.PhysModelVertices.ToArray(), GCHandleType.Pinned);
					deallocationList.Add(physModelBufferHandle);
					result.PhysModelVertices = new VertexAttributeBufferDescription()
					{
						VertexBuffer = physModelBufferHandle.AddrOfPinnedObject(),
						DataType = VertexDataType.VEC3_SFLOAT_32,
						AttributeType = VertexAttributeType.POSITION,
						NumberOfVertices = (uint) modelGeometry.PhysModelVertices.Count
					};
					
					var physModelIndicesBufferHandle = GCHandle.Alloc(modelGeometry.PhysModelIndices.ToArray(), GCHandleType.Pinned);
					deallocationList.Add(physModelIndicesBufferHandle);
					result.PhysModelIndexBuffer = physModelIndicesBufferHandle.AddrOfPinnedObject();
					result.PhysModelIndexBufferSize = (uint) modelGeometry.PhysModelIndices.Count;

					result.PhysModelType = modelGeometry.PhysModelType;
				}
			}

			if (modelGeometry.Decals != null)
			{
				result.DecalParamsBufferSize = (uint) modelGeometry.Decals.Count;
				// Each decal is converted with DecalDataParams.FromDecal, so the buffer holds one
				// converted entry per decal, matching DecalParamsBufferSize.
				var decalParamsBufferHandle = GCHandle.Alloc(modelGeometry.Decals.Select(DecalDataParams.FromDecal).ToArray(), GCHandleType.Pinned);
				result.DecalParamsBuffer = decalParamsBufferHandle.AddrOfPinnedObject();
				deallocationList.Add(decalParamsBufferHandle);
			}

			result.FamilyClass = (ulong) modelGeometry.FamilyClass;

			result.BillboardFlags = modelGeometry.BillboardFlags;

			return result;
		}
	}

	/// <summary>
	/// Holds three pointer and element-count pairs. Any pair whose source list is null stays zero.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct PlaceholderGeometryParams
	{
		public IntPtr VertexBuffer;

		public ulong VertexBufferSize;

		public IntPtr NormalBuffer;

		public ulong NormalBufferSize;

		public IntPtr IndexBuffer;

		public ulong IndexBufferSize;

		/// <summary>
		/// Creates the struct and activates marshalingDeallocations.
		/// </summary>
		/// <param name="placeholderGeometry">geometry together with indices collectors</param>
		/// <param name="marshalingDeallocations">release to free the marshaled memory (which is most probably unmanaged then)</param>
		/// <returns></returns>
		public static PlaceholderGeometryParams Allocate(DataModel.PlaceholderData placeholderGeometry, out Action marshalingDeallocations)
		{
			// Works like the model version: each non-null list is copied, pinned and recorded in
			// the list that the returned action frees.
			var deallocationList = new List<GCHandle>();
			marshalingDeallocations = () =>
			{
				foreach (var gcHandle in deallocationList)
				{
					gcHandle.Free();
				}
			};
			var result = new PlaceholderGeometryParams();

			if (placeholderGeometry.Vertices != null)
			{
				result.VertexBufferSize = (uint) placeholderGeometry.Vertices.Count;
				var handle = GCHandle.Alloc(placeholderGeometry.Vertices.ToArray(), GCHandleType.Pinned);
				result.VertexBuffer = handle.AddrOfPinnedObject();
				deallocationList.Add(handle);
			}

			if (placeholderGeometry.Normals != null)
			{
				result.NormalBufferSize = (uint) placeholderGeometry.Normals.Count;
				var handle = GCHandle.Alloc(placeholderGeometry.Normals.ToArray(), GCHandleType.Pinned);
				result.NormalBuffer = handle.AddrOfPinnedObject();
				deallocationList.Add(handle);
			}

			// Indices from all collectors are appended in collector order into one int buffer, and
			// IndexBufferSize is their total count.
			if (placeholderGeometry.IndexCollectors != null)
			{
				var materialIndexGroups = new CollectIndices[placeholderGeometry.IndexCollectors.Count];
				var indexBuffer = new List<int>();
				for (var i = 0; i < placeholderGeometry.IndexCollectors.Count; i++)
				{
					materialIndexGroups[i].FrontFaceMaterialID = placeholderGeometry.IndexCollectors[i].MaterialId;
					materialIndexGroups[i].BackFaceMaterialID = placeholderGeometry.IndexCollectors[i].BacksideMaterialId;
					materialIndexGroups[i].StartIndex = indexBuffer.Count;
					materialIndexGroups[i].NumIndices = placeholderGeometry.IndexCollectors[i].Indices.Count;
					indexBuffer.AddRange(placeholderGeometry.IndexCollectors[i].Indices);
				}

				result.IndexBufferSize = (uint) indexBuffer.Count;
				var handle = GCHandle.Alloc(indexBuffer.ToArray(), GCHandleType.Pinned);
				result.IndexBuffer = handle.AddrOfPinnedObject();
				deallocationList.Add(handle);
			}

			return result;
		}
	}

	/// <summary>
	/// Per-instance appearance block: a transformation followed by diffuse and ambient RGBA
	/// components, roughness and specular brightness, in this field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct PlaceholderInstanceParams
	{
		/// <summary>
		/// Default grey level used for the R, G and B channels by CreateDefault. Alpha is set
		/// separately to 1.
		/// </summary>
		private const float DIFFUSE_COLOR_DEFAULT = 0.9f;
		private const float AMBIENT_COLOR_DEFAULT = 0.7f;

		public PlaceholderTransformation Transformation;

		public float DiffuseR;

		public float DiffuseG;

		public float DiffuseB;

		public float DiffuseA;

		public float AmbientR;

		public float AmbientG;

		public float AmbientB;

		public float AmbientA;
		
		public float Roughness;

		public float SpecularBrightness;

		/// <summary>
		/// Identity rotation/scale, zero translation (a new float[3] is all zeros), light grey
		/// opaque diffuse (0.9), darker grey opaque ambient (0.7), roughness 0.8 and specular
		/// brightness 1.
		/// </summary>
		public static PlaceholderInstanceParams CreateDefault()
			=> new PlaceholderInstanceParams
			{
				Transformation = new PlaceholderTransformation
				{
					RotationScale = new[]
					{
						1f, 0f, 0f,
						0f, 1f, 0f,
						0f, 0f, 1f,
					},
					Translation = new float[3],
				},
				DiffuseR = DIFFUSE_COLOR_DEFAULT,
				DiffuseG = DIFFUSE_COLOR_DEFAULT,
				DiffuseB = DIFFUSE_COLOR_DEFAULT,
				DiffuseA = 1f,
				AmbientR = AMBIENT_COLOR_DEFAULT,
				AmbientG = AMBIENT_COLOR_DEFAULT,
				AmbientB = AMBIENT_COLOR_DEFAULT,
				AmbientA = 1f,
				Roughness = 0.8f,
				SpecularBrightness = 1f,
			};
	}

	/// <summary>
	/// The two arrays are marshaled inline, with SizeConst fixing their lengths at 9 and 3
	/// elements.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct PlaceholderTransformation
	{
		// array of 9 floats: a 3x3 rotation & scale matrix
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
		public float[] RotationScale;

		// array of 3 floats: translation vector
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public float[] Translation;

		/// <summary>
		/// A plain struct copy would share both arrays with the original. Cloning each array lets
		/// the copy be changed independently. Both arrays must be non-null, since Clone is called
		/// on each.
		/// </summary>
		public PlaceholderTransformation DeepClone()
		{
			return new PlaceholderTransformation
			{
				RotationScale = (float[]) RotationScale.Clone(),
				Translation = (float[]) Translation.Clone(),
			};
		}
	}

	/// <summary>
	/// Error report that also carries the GPU vendor, camera parameters and time data alongside the
	/// code, kind and message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct EngineErrorState
	{
		public GpuVendorAPI GpuVendor;
		public ErrorStateType ErrorCode;

		/// <summary>
		/// Backed by uint, so each member's numeric value, not just its name, defines what is
		/// exchanged.
		/// </summary>
		public enum ErrorStateKind : uint
		{
			ERRORCAUSE_UNKNOWN = 0,
			ERRORCAUSE_NOT_ENOUGH_GPU_MEMORY = 1,
		}

		public ErrorStateKind ErrorKind;

		public string Message;

		public CameraParams CameraParameters;

		public TimeData TimeData;
	}

	/// <summary>
	/// Values don't follow key order. For example, SCAN_0 is 11 while SCAN_1 is 2. So don't derive
	/// one key from another by arithmetic or ranges.
	/// </summary>
	public enum KeyScancode : ushort
	{
		SCAN_0 = 11,
		SCAN_1 = 2,
		SCAN_2 = 3,
		SCAN_3 = 4,
		SCAN_4 = 5,
		SCAN_5 = 6,
		SCAN_6 = 7,
		SCAN_7 = 8,
		SCAN_8 = 9,
		SCAN_9 = 10,
		SCAN_A = 30,
		SCAN_B = 48,
		SCAN_C = 46,
		SCAN_D = 32,
		SCAN_E = 18,
		SCAN_F = 33,
		SCAN_G = 34,
		SCAN_H = 35,
		SCAN_I = 23,
		SCAN_J = 36,
		SCAN_K = 37,
		SCAN_L = 38,
		SCAN_M = 50,
		SCAN_N = 49,
		SCAN_O = 24,
		SCAN_P = 25,
		SCAN_Q = 16,
		SCAN_R = 19,
		SCAN_S = 31,
		SCAN_T = 20,
		SCAN_U = 22,
		SCAN_V = 47,
		SCAN_W = 17,
		SCAN_X = 45,
		SCAN_Y = 21,
		SCAN_Z = 44,
		SCAN_TILDE = 41,
		SCAN_ESC = 1,

		SCAN_NUM0 = 82,
		SCAN_NUM1 = 79,
		SCAN_NUM2 = 80,
		SCAN_NUM3 = 81,
		SCAN_NUM4 = 75,
		SCAN_NUM5 = 76,
		SCAN_NUM6 = 77,
		SCAN_NUM7 = 71,
		SCAN_NUM8 = 72,
		SCAN_NUM9 = 73,
		SCAN_NUM_ENTER = 57372,
		SCAN_LSHIFT = 42,
		SCAN_RSHIFT = 54,
		SCAN_LCTRL = 29,
		SCAN_RCTRL = 57373,
		SCAN_LALT = 56,
		SCAN_RALT = 57400,
		SCAN_ENTER = 28,
		SCAN_SPACE = 57,
		SCAN_HOME = 57415,
		SCAN_ARROWUP = 57416,
		SCAN_PAGEUP = 57417,
		SCAN_ARROWLEFT = 57419,
		SCAN_ARROWRIGHT = 57421,
		SCAN_END = 57423,
		SCAN_ARROWDOWN = 57424,
		SCAN_PAGEDOWN = 57425,
		SCAN_INSERT = 57426,
		SCAN_DELETE = 57427,

		SCAN_MINUS = 12,
		SCAN_EQUALS = 13,
		SCAN_BACKSPACE = 14,
		SCAN_TAB = 15,
		SCAN_F1 = 59,
		SCAN_F2 = 60,
		SCAN_F3 = 61,
		SCAN_F4 = 62,
		SCAN_F5 = 63,
		SCAN_F6 = 64,
		SCAN_F7 = 65,
		SCAN_F8 = 66,
		SCAN_F9 = 67,
		SCAN_F10 = 68,
		SCAN_F11 = 87,
		SCAN_F12 = 88,
	}

	/// <summary>
	/// Describes one slice of the shared index buffer: StartIndex and NumIndices count int indices,
	/// not bytes or triangles.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct MaterialIndexGroup
	{
		/// <summary>
		/// Both constants equal uint.MaxValue, so an unbounded LOD end and a missing index share
		/// the same value.
		/// </summary>
		public const uint MAX_VIS_LOD_INDEX = uint.MaxValue;
		public const uint NO_INDEX = uint.MaxValue;

		public uint StartIndex;
		public uint NumIndices;

		public uint FrontFaceMaterialID;
		public uint BackFaceMaterialID;

		// LOD Params

		/// How many levels up from this LOD we should be visible. Use 0 for always.
		public uint VisibleLODStart;
		/// How many levels down from this LOD we should be visible. Use MAX_VIS_LOD_INDEX for infinite.
		public uint VisibleLODEnd;
	}

	/// <summary>
	/// Members carry implicit values 0 to 4, so inserting or reordering members changes the numbers
	/// stored in PhysModelType.
	/// </summary>
	[System.Serializable]
	public enum PhysModelType
	{
		ORIGINAL_MODEL,
		PHYS_MODEL,
		NO_PHYS,
		BOX,
		SPHERE
	}

	/// <summary>
	/// NumberOfVertices counts elements of DataType, not bytes. A zero VertexBuffer with count 0
	/// marks an attribute slot that holds no data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct VertexAttributeBufferDescription
	{
		public IntPtr VertexBuffer;

		public VertexDataType DataType;

		public VertexAttributeType AttributeType;

		public ulong NumberOfVertices;
	}

	/// <summary>
	/// Values are implicit (POSITION = 0 through TANGENT = 5), so member order is part of the data
	/// format.
	/// </summary>
	[System.Serializable]
	public enum VertexAttributeType
	{
		POSITION,
		NORMAL,
		UVS_FRONT,
		UVS_BACK,
		ANIM_VEGETATION_COLOR,
		TANGENT,
	}

	[System.Serializable]
	public enum VertexDataType
	{
		UINT_32,
		UVEC4_16,
		VEC2_SFLOAT_32,
		VEC3_SFLOAT_32,
		VEC4_SFLOAT_32,
	}

	/// <summary>
	/// ShakyCam and EasingInOut are each marshaled as a single byte through I1, not the default
	/// four-byte Win32 BOOL.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[System.Serializable]
	public struct VideoPathParams
	{
		public float TotalDuration;

		[MarshalAs(UnmanagedType.I1)]
		public bool ShakyCam;

		[MarshalAs(UnmanagedType.I1)]
		public bool EasingInOut;
	}
}
