using System.Collections.Generic;
using System.Linq;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Links the customizable submeshes of an asset that draw the same material: within a variant,
/// the first customizable submesh (in mesh-then-submesh order) of a material keeps its
/// customization, and every later one gets a <see cref="LinkMaterialCustomization"/> pointing at
/// it, so one customization changes all of them.
/// </summary>
public static class AssetCustomizationLinker
{
    /// <summary>
    /// Stands in place of a submesh's customization and names the submesh whose material it
    /// takes.
    /// </summary>
    public record LinkMaterialCustomization : AssetMaterialCustomization
    {
        public int MeshIndex { get; init; }

        public int SubmeshIndex { get; init; }

        public LinkMaterialCustomization(AssetMaterialCustomizationType type, int meshIndex, int submeshIndex)
        {
            Type = type;
            MeshIndex = meshIndex;
            SubmeshIndex = submeshIndex;
        }
    }

    /// <summary>
    /// Returns a copy of the asset with linked submeshes; the given asset is left unchanged, and
    /// a null asset gives null.
    /// </summary>
    public static Asset CreateLinkCustomizations(Asset asset)
    {
        if (asset == null)
        {
            return null;
        }

        return asset with { Variants = asset.Variants.Select(LinkVariant).ToArray() };
    }

    private static AssetVariant LinkVariant(AssetVariant variant)
    {
        var targets = new Dictionary<int, (int Mesh, int Submesh)>();
        var meshes = new AssetMesh[variant.Meshes.Length];
        for (int meshIndex = 0; meshIndex < variant.Meshes.Length; meshIndex++)
        {
            AssetMesh mesh = variant.Meshes[meshIndex];
            var subMeshes = new AssetSubMesh[mesh.SubMeshes.Length];
            for (int submeshIndex = 0; submeshIndex < mesh.SubMeshes.Length; submeshIndex++)
            {
                AssetSubMesh subMesh = mesh.SubMeshes[submeshIndex];
                AssetMaterialCustomization customization = subMesh.MaterialCustomization;
                if (customization == null || customization is LinkMaterialCustomization)
                {
                    subMeshes[submeshIndex] = subMesh;
                }
                else if (targets.TryGetValue(subMesh.MaterialIndex, out var target))
                {
                    subMeshes[submeshIndex] = subMesh with
                    {
                        MaterialCustomization = new LinkMaterialCustomization(customization.Type, target.Mesh, target.Submesh)
                    };
                }
                else
                {
                    targets[subMesh.MaterialIndex] = (meshIndex, submeshIndex);
                    subMeshes[submeshIndex] = subMesh;
                }
            }

            meshes[meshIndex] = mesh with { SubMeshes = subMeshes };
        }

        return variant with { Meshes = meshes };
    }
}
