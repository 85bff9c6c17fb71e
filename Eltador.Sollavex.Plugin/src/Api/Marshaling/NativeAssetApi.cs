/*
 * Declares the native asset entry points and the sequential structs they exchange. A caller
 * registers placement callbacks through SetCallback and starts interactive placement with
 * PlaceAsset, or creates, modifies and deletes objects directly by Guid. Results come back as
 * AssetApiOperationResult or as plain values. Each entry point name is the AssetApi type name
 * joined to the method name by an underscore.
 */
using GlmSharp;
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using Eltador.Cad.Assets;
using ScriptApi = Eltador.Sollavex.Plugin.Api.Marshaling.NativeScriptApi;
using Eltador.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeAssetApi
{
	/// <summary>
	/// The two delegates are marshaled to native function pointers. The instances passed in must
	/// stay referenced on the managed side for as long as native code may call them, or the garbage
	/// collector may reclaim them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct AssetCallbacks
	{
		public readonly AssetPlacementEndedCallback OnEndPlacement;
		public readonly AssetPlacedCallback OnAssetPlaced;

		public AssetCallbacks(AssetPlacementEndedCallback onEndPlacement, AssetPlacedCallback onAssetPlaced)
		{
			OnEndPlacement = onEndPlacement;
			OnAssetPlaced = onAssetPlaced;
		}
	}

	/// <summary>
	/// The field order is the native layout, so changing or reordering fields breaks the native
	/// reader. Each UnmanagedSpan holds a Size followed by a pointer, so the name and mesh buffers
	/// must stay valid while native code reads them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct PlaceableAsset
	{
		public readonly Guid Id;
		public readonly UnmanagedSpan<char> Name;
		public readonly UnmanagedSpan<vec3> Vertices;
		public readonly UnmanagedSpan<int> TriangleIndices;
		public readonly AssetSourceType SourceType;

		public PlaceableAsset(Guid id, UnmanagedSpan<char> name, UnmanagedSpan<vec3> vertices,
			UnmanagedSpan<int> triangleIndices, AssetSourceType sourceType)
		{
			Id = id;
			Name = name;
			Vertices = vertices;
			TriangleIndices = triangleIndices;
			SourceType = sourceType;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public readonly struct AssetScalingData
	{
		public readonly ScaleMethod ScaleMethod;
		public readonly dvec3 Scale;

		public AssetScalingData(ScaleMethod scaleMethod, dvec3 scale)
		{
			ScaleMethod = scaleMethod;
			Scale = scale;
		}
	}

	/// <summary>
	/// Groups the transform, the scaling and the parametric options that CreateAsset and
	/// ModifyAsset both take.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct AssetModifyData
	{
		public readonly dmat4 Transform;
		public readonly AssetScalingData ScalingData;
		public readonly UnmanagedSpan<char> ParametricOptionsData;

		public AssetModifyData(dmat4 transform, AssetScalingData scalingData,
			UnmanagedSpan<char> parametricOptionsData)
		{
			Transform = transform;
			ScalingData = scalingData;
			ParametricOptionsData = parametricOptionsData;
		}
	}

	public delegate void AssetPlacedCallback(in Guid assetId, AssetSourceType assetSourceType);

	public delegate void AssetPlacementEndedCallback(Bool isPlacementSuccessful);

	/// <summary>
	/// For example, this entry point resolves to AssetApi_SetCallback.
	/// </summary>
	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(SetCallback)}")]
	public static extern void SetCallback(in AssetCallbacks callbacks);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(PlaceAsset)}")]
	public static extern void PlaceAsset(
		in PlaceableAsset placeableAsset,
		in UnmanagedSpan<char> parametricOptionsData
	);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(CreateAsset)}")]
	public static extern AssetApiOperationResult CreateAsset(
		in PlaceableAsset placeableAsset,
		in AssetModifyData modifyData
	);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(ModifyAsset)}")]
	public static extern AssetApiOperationResult ModifyAsset(in Guid objectId, in AssetModifyData modifyData);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(DeleteAsset)}")]
	public static extern AssetApiOperationResult DeleteAsset(in Guid objectId);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(GetTransform)}")]
	public static extern dmat4 GetTransform(in Guid objectId);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(ResetObject)}")]
	public static extern void ResetObject(in Guid objectId);

	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(AssetApi)}_{nameof(GetFirstObjectInHierarchy)}")]
	public static extern Guid GetFirstObjectInHierarchy(in Guid objectId);
}
