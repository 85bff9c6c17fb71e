/*
 * Identifies an asset model by variant, source and optional parametric options. Default equality
 * compares all three, with ParametricOptions compared as strings, so null and empty differ.
 * UncustomizedEqualityComparer ignores the options, so customized placements of one variant match.
 */
using System;
using System.Collections.Generic;
using Eltador.Cad.Assets;
using JetBrains.Annotations;

namespace Eltador.Renderer;

public readonly partial struct AssetModelKey : IEquatable<AssetModelKey>
{
	[UsedImplicitly]
	public readonly Guid VariantId;

	[UsedImplicitly]
	public readonly AssetSourceType Source;

	[UsedImplicitly]
	[CanBeNull]
	public readonly string ParametricOptions;

	public AssetModelKey(Guid variantId, AssetSourceType source, string parametricOptions)
	{
		VariantId = variantId;
		Source = source;
		ParametricOptions = parametricOptions;
	}

	/// <summary>
	/// Converts the other source enum to this one by numeric cast.
	/// </summary>
	public AssetModelKey(Guid variantId, Eltador.Assets.AssetSourceType source, string parametricOptions)
		: this(variantId, (AssetSourceType)source, parametricOptions)
	{
	}

	public override bool Equals(object obj)
	{
		if (obj is AssetModelKey)
		{
			AssetModelKey other = (AssetModelKey)obj;
			return this == other;
		}
		return false;
	}

	public bool Equals(AssetModelKey other)
	{
		return this == other;
	}

	public static bool operator ==(AssetModelKey left, AssetModelKey right)
	{
		if (left.VariantId == right.VariantId && left.Source == right.Source)
		{
			return left.ParametricOptions == right.ParametricOptions;
		}
		return false;
	}

	public static bool operator !=(AssetModelKey left, AssetModelKey right)
	{
		return !(left == right);
	}

	/// <summary>
	/// Treats keys that differ only in ParametricOptions as equal.
	/// </summary>
	public static IEqualityComparer<AssetModelKey> UncustomizedEqualityComparer { get; } =
		new UncustomizedEqualityComparer_();

	private partial class UncustomizedEqualityComparer_ : IEqualityComparer<AssetModelKey>
	{
		public bool Equals(AssetModelKey x, AssetModelKey y)
		{
			if (x.VariantId == y.VariantId)
			{
				return x.Source == y.Source;
			}
			return false;
		}
	}
}
