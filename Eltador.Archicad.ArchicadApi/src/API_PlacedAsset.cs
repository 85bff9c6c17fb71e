/*
 * Describes an asset placed in a model: a transform of position, angle, per-axis scale and
 * reflection flag, together with an asset id, source type and parametric options text. The
 * transform converts through the layout marshaller named in its attribute, while the placed-asset
 * data uses MarshalAs attributes on its string fields.
 */
using Eltador.Cad.Assets;
using Eltador.Marshaling;
using GlmSharp;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi
{
	[Serializable]
	[System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<ArchicadTransform, Marshaling.NativeLayout.ArchicadTransform>))]
	public readonly struct ArchicadTransform
	{
		public readonly dvec3 Position;

		public readonly double Angle;

		public readonly dvec3 ScalingFactor;

		public readonly Bool Reflected;

		public ArchicadTransform(dvec3 position, double angle, dvec3 scalingFactor, bool reflected)
		{
			Position = position;
			Angle = angle;
			ScalingFactor = scalingFactor;
			Reflected = (Bool)reflected;
		}
	}

	[Serializable]
	public readonly struct EltadorPlacedAssetData
	{
		/// <summary>
		/// Must stay equal to the SizeConst on AssetId below.
		/// </summary>
		public const int IdLengthBytes = 38;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 38)]
		public readonly string AssetId;

		public readonly ArchicadTransform Transform;

		public readonly AssetSourceType AssetSourceType;

		/// <summary>
		/// Marshalled as a pointer to a separate wide string, not inline.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string ParametricOptionsData;

		public EltadorPlacedAssetData(string assetId, ArchicadTransform transform, AssetSourceType assetSourceType, string parametricOptionsData)
		{
			AssetId = assetId;
			Transform = transform;
			AssetSourceType = assetSourceType;
			ParametricOptionsData = parametricOptionsData;
		}
	}
}
