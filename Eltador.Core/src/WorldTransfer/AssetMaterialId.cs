/*
 * Identifies an asset material by asset id, source, name and customization data, with value
 * equality over all four fields.
 */
using System;
using System.Collections.Generic;
using Eltador.Cad.Assets;
using Eltador.Assets.Customization;

namespace Eltador.WorldTransfer;

public readonly struct AssetMaterialId : IEquatable<AssetMaterialId>
{
    public Guid AssetId { get; init; }

    public AssetSourceType Source { get; init; }

    public string Name { get; init; }

    public IMaterialCustomizationData CustomizationData { get; init; }

    public override bool Equals(object obj)
    {
        if (obj is AssetMaterialId other)
        {
            // Any object that is not an AssetMaterialId, including null, is unequal.
            return this == other;
        }
        return false;
    }

    public bool Equals(AssetMaterialId other)
    {
        return this == other;
    }

    public override int GetHashCode()
    {
        // Mixes the same four fields that == compares, multiplying by 397 between steps, so equal
        // ids always hash equally; null name or customization data adds 0.
        return (((AssetId.GetHashCode() * 397) ^ (int)Source) * 397 ^ (Name?.GetHashCode() ?? 0)) * 397 ^ (CustomizationData?.GetHashCode() ?? 0);
    }

    public static bool operator ==(AssetMaterialId left, AssetMaterialId right)
    {
        return EqualityComparer<Guid>.Default.Equals(left.AssetId, right.AssetId)
            && EqualityComparer<AssetSourceType>.Default.Equals(left.Source, right.Source)
            && EqualityComparer<string>.Default.Equals(left.Name, right.Name)
            && EqualityComparer<IMaterialCustomizationData>.Default.Equals(left.CustomizationData, right.CustomizationData);
    }

    public static bool operator !=(AssetMaterialId left, AssetMaterialId right)
    {
        return !(left == right);
    }
}
