/*
 * Defines immutable records for an asset's meshes, sub-meshes and material customizations, plus a
 * package layer that stores an asset as one JSON definition file with separate buffer and material
 * files. Serialize rebuilds the definition's buffer views from the lazy buffer builders and writes
 * the definition under a GUID-based name. It then writes each buffer under buffers/ and copies
 * each material stream under materials/, pairing definition names with package entries by
 * position. Deserialize reads the definition at once but wraps every buffer and material in a Lazy
 * that opens its file only on first use, for example through AssetPackage.GetBufferData. Every
 * file name taken from the definition passes through CombineWithinDirectory, which rejects names
 * resolving outside their folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GlmSharp;
using Newtonsoft.Json;
using Eltador.FileFormats;
using Eltador.FileFormats.AssetFormat.Serialization;

namespace Eltador.FileFormats.AssetFormat {
    /// <summary>
    /// Customization of kind Partial that carries material properties; the constructor stamps the
    /// inherited Type so instances built with new report the kind matching this record.
    /// </summary>
    [Serializable]
    public record PartialAssetMaterialCustomization : AssetMaterialCustomization
    {
        /// <summary>
        /// Held and compared by reference: Equals and GetHashCode use the default array comparer,
        /// so two instances holding equal elements in separate arrays are unequal, and a with-copy
        /// shares this same array.
        /// </summary>
        readonly AssetMaterialProperty[] customizableProperties;

        protected override Type EqualityContract => typeof(PartialAssetMaterialCustomization);

        public PartialAssetMaterialCustomization() {
            this.Type = AssetMaterialCustomizationType.Partial;
        }

        public required AssetMaterialProperty[] CustomizableProperties { get => customizableProperties; init => customizableProperties = value; }

        /// <summary>
        /// Produces text of the form PartialAssetMaterialCustomization { members }; the space
        /// before the closing brace is added only when PrintMembers reports output, which it always
        /// does here.
        /// </summary>
        public override System.String ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(PartialAssetMaterialCustomization));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Writes the base members first and a comma only if the base wrote any; Append(object) on
        /// an array writes the array's type name, not its elements.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("CustomizableProperties = ");
            builder.Append(CustomizableProperties);
            return true;
        }

        /// <summary>
        /// Multiplies the base hash by -1521134295 and adds the array's hash, the same
        /// multiply-then-add scheme the other records here use; the array part depends on its
        /// identity, not its contents.
        /// </summary>
        public override Int32 GetHashCode() => base.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<AssetMaterialProperty[]>.Default.GetHashCode(customizableProperties);

        /// <summary>
        /// True for the same reference; otherwise base.Equals must succeed before the arrays are
        /// compared, and they must be the very same instance.
        /// </summary>
        public virtual Boolean Equals(PartialAssetMaterialCustomization other) => (ReferenceEquals(this, other) || (base.Equals(other) && System.Collections.Generic.EqualityComparer<AssetMaterialProperty[]>.Default.Equals(customizableProperties, other.customizableProperties)));

        /// <summary>
        /// Copy constructor used by with-expressions; it copies the array reference, and
        /// SetsRequiredMembers lets callers of it skip setting CustomizableProperties.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        protected PartialAssetMaterialCustomization(PartialAssetMaterialCustomization original) : base(original)
        {
            customizableProperties = original.customizableProperties;
        }
    }

    /// <summary>
    /// Customization of kind Selection holding integer indices; like the Partial record it uses its
    /// array by reference when printing, hashing, comparing and copying.
    /// </summary>
    [Serializable]
    public record SelectiveAssetMaterialCustomization : AssetMaterialCustomization
    {
        readonly Int32[] alternativeMaterialIndices;

        protected override Type EqualityContract => typeof(SelectiveAssetMaterialCustomization);

        public SelectiveAssetMaterialCustomization() {
            this.Type = AssetMaterialCustomizationType.Selection;
        }

        public required Int32[] AlternativeMaterialIndices { get => alternativeMaterialIndices; init => alternativeMaterialIndices = value; }

        public override System.String ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(SelectiveAssetMaterialCustomization));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("AlternativeMaterialIndices = ");
            builder.Append(AlternativeMaterialIndices);
            return true;
        }

        public override Int32 GetHashCode() => base.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<Int32[]>.Default.GetHashCode(alternativeMaterialIndices);

        public virtual Boolean Equals(SelectiveAssetMaterialCustomization other) => (ReferenceEquals(this, other) || (base.Equals(other) && System.Collections.Generic.EqualityComparer<Int32[]>.Default.Equals(alternativeMaterialIndices, other.alternativeMaterialIndices)));

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        protected SelectiveAssetMaterialCustomization(SelectiveAssetMaterialCustomization original) : base(original)
        {
            alternativeMaterialIndices = original.alternativeMaterialIndices;
        }
    }

    /// <summary>
    /// Named mesh built from sub-meshes with an optional integer list and a flat transformation
    /// array; as the root of its own hierarchy it checks null and EqualityContract itself, so it
    /// never equals an instance of a different runtime type.
    /// </summary>
    [Serializable]
    public record AssetMesh
    {
        readonly String name;
        readonly AssetSubMesh[] subMeshes;
        readonly Int32[] lodLevels;
        readonly Single[] transformation;

        protected virtual Type EqualityContract => typeof(AssetMesh);

        public required String Name { get => name; init => name = value; }

        public required AssetSubMesh[] SubMeshes { get => subMeshes; init => subMeshes = value; }

        public Int32[] LodLevels { get => lodLevels; init => lodLevels = value; }

        public Single[] Transformation { get => transformation; init => transformation = value; }

        /// <summary>
        /// Defaults apply only when built through this constructor, e.g. by an object initializer:
        /// LodLevels becomes an empty array instead of null, and Transformation becomes the 16
        /// values of a GlmSharp identity 4x4 matrix. Initializer values are assigned after this
        /// body, so supplied values replace these defaults.
        /// </summary>
        public AssetMesh() {
            this.LodLevels = Array.Empty<Int32>();
            this.Transformation = mat4.Identity.Values1D;
        }


        public override System.String ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(AssetMesh));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Prints all four members in declaration order; the three arrays appear as their type
        /// names rather than their elements.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Name = ");
            builder.Append((object)Name);
            builder.Append(", SubMeshes = ");
            builder.Append(SubMeshes);
            builder.Append(", LodLevels = ");
            builder.Append(LodLevels);
            builder.Append(", Transformation = ");
            builder.Append(Transformation);
            return true;
        }

        /// <summary>
        /// Starts from the hash of EqualityContract, then for each field in declaration order
        /// multiplies by -1521134295 and adds the field's hash. Arrays contribute reference hashes,
        /// so replacing an array with an equal-content copy changes the result.
        /// </summary>
        public override Int32 GetHashCode() => (((System.Collections.Generic.EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<String>.Default.GetHashCode(name)) * -1521134295 + System.Collections.Generic.EqualityComparer<AssetSubMesh[]>.Default.GetHashCode(subMeshes)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32[]>.Default.GetHashCode(lodLevels)) * -1521134295 + System.Collections.Generic.EqualityComparer<Single[]>.Default.GetHashCode(transformation);

        /// <summary>
        /// Equal only to a non-null record of the same EqualityContract whose name matches by
        /// string value and whose three arrays are the very same instances.
        /// </summary>
        public virtual Boolean Equals(AssetMesh other) => (ReferenceEquals(this, other) || (((Object)other is not null) && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<String>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<AssetSubMesh[]>.Default.Equals(subMeshes, other.subMeshes) && System.Collections.Generic.EqualityComparer<Int32[]>.Default.Equals(lodLevels, other.lodLevels) && System.Collections.Generic.EqualityComparer<Single[]>.Default.Equals(transformation, other.transformation)));

        /// <summary>
        /// Used by with-expressions; it bypasses the parameterless constructor, so no defaults are
        /// reapplied, and the copy shares all three arrays with the original.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        protected AssetMesh(AssetMesh original)
        {
            name = original.name;
            subMeshes = original.subMeshes;
            lodLevels = original.lodLevels;
            transformation = original.transformation;
        }
    }
    /// <summary>
    /// Mesh reduced to two required buffer view indices, with value equality over just those two
    /// integers.
    /// </summary>
    [Serializable]
    public record AssetPlaceholderMesh
    {
        readonly Int32 verticesBufferViewIndex;
        readonly Int32 indicesBufferViewIndex;

        protected virtual Type EqualityContract => typeof(AssetPlaceholderMesh);

        public required Int32 VerticesBufferViewIndex { get => verticesBufferViewIndex; init => verticesBufferViewIndex = value; }

        public required Int32 IndicesBufferViewIndex { get => indicesBufferViewIndex; init => indicesBufferViewIndex = value; }

        public override System.String ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(AssetPlaceholderMesh));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("VerticesBufferViewIndex = ");
            builder.Append(this.VerticesBufferViewIndex.ToString());
            builder.Append(", IndicesBufferViewIndex = ");
            builder.Append(this.IndicesBufferViewIndex.ToString());
            return true;
        }

        public override Int32 GetHashCode() => (System.Collections.Generic.EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(verticesBufferViewIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(indicesBufferViewIndex);

        public virtual Boolean Equals(AssetPlaceholderMesh other) => (ReferenceEquals(this, other) || (((Object)other is not null) && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(verticesBufferViewIndex, other.verticesBufferViewIndex) && System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(indicesBufferViewIndex, other.indicesBufferViewIndex)));

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        protected AssetPlaceholderMesh(AssetPlaceholderMesh original)
        {
            verticesBufferViewIndex = original.verticesBufferViewIndex;
            indicesBufferViewIndex = original.indicesBufferViewIndex;
        }

        public AssetPlaceholderMesh() { }
    }

    /// <summary>
    /// Represents a sub mesh of a <see cref="AssetMesh"/>.
    /// </summary>
    [Serializable]
    public record AssetSubMesh
    {
        /// <summary>
        /// Vertex and index views are required integers. Normals, texture coordinates and vertex
        /// colors are nullable so a sub-mesh can omit them. MaterialCustomization is neither
        /// required nor defaulted and stays null unless set.
        /// </summary>
        readonly Int32 materialIndex;
        readonly AssetMaterialCustomization materialCustomization;
        readonly Int32 verticesBufferViewIndex;
        readonly Int32 indicesBufferViewIndex;
        readonly Int32? normalsBufferViewIndex;
        readonly Int32? textureCoordinatesBufferViewIndex;
        readonly Int32? vertexColorsBufferViewIndex;

        protected virtual Type EqualityContract => typeof(AssetSubMesh);

        public required Int32 MaterialIndex { get => materialIndex; init => materialIndex = value; }

        /// <summary>
        /// Read and written by AssetMaterialCustomizationConverter rather than by Newtonsoft's
        /// default handling of the declared base type.
        /// </summary>
        [JsonConverter(typeof(AssetMaterialCustomizationConverter))]
        public AssetMaterialCustomization MaterialCustomization { get => materialCustomization; init => materialCustomization = value; }

        public required Int32 VerticesBufferViewIndex { get => verticesBufferViewIndex; init => verticesBufferViewIndex = value; }

        public required Int32 IndicesBufferViewIndex { get => indicesBufferViewIndex; init => indicesBufferViewIndex = value; }

        public Int32? NormalsBufferViewIndex { get => normalsBufferViewIndex; init => normalsBufferViewIndex = value; }

        public Int32? TextureCoordinatesBufferViewIndex { get => textureCoordinatesBufferViewIndex; init => textureCoordinatesBufferViewIndex = value; }

        public Int32? VertexColorsBufferViewIndex { get => vertexColorsBufferViewIndex; init => vertexColorsBufferViewIndex = value; }

        public override System.String ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(AssetSubMesh));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// A null optional index prints as nothing after its equals sign, because Nullable ToString
        /// returns an empty string without a value; a null MaterialCustomization also appends
        /// nothing.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("MaterialIndex = ");
            builder.Append(this.MaterialIndex.ToString());
            builder.Append(", MaterialCustomization = ");
            builder.Append(this.MaterialCustomization);
            builder.Append(", VerticesBufferViewIndex = ");
            builder.Append(this.VerticesBufferViewIndex.ToString());
            builder.Append(", IndicesBufferViewIndex = ");
            builder.Append(this.IndicesBufferViewIndex.ToString());
            builder.Append(", NormalsBufferViewIndex = ");
            builder.Append(this.NormalsBufferViewIndex.ToString());
            builder.Append(", TextureCoordinatesBufferViewIndex = ");
            builder.Append(this.TextureCoordinatesBufferViewIndex.ToString());
            builder.Append(", VertexColorsBufferViewIndex = ");
            builder.Append(this.VertexColorsBufferViewIndex.ToString());
            return true;
        }

        public override Int32 GetHashCode() => ((((((System.Collections.Generic.EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(materialIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<AssetMaterialCustomization>.Default.GetHashCode(materialCustomization)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(verticesBufferViewIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(indicesBufferViewIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32?>.Default.GetHashCode(normalsBufferViewIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32?>.Default.GetHashCode(textureCoordinatesBufferViewIndex)) * -1521134295 + System.Collections.Generic.EqualityComparer<Int32?>.Default.GetHashCode(vertexColorsBufferViewIndex);

        /// <summary>
        /// Nullable indices match when both are null or both hold the same value; the customization
        /// is compared through the default comparer for its declared type.
        /// </summary>
        public virtual Boolean Equals(AssetSubMesh other) => (ReferenceEquals(this, other) || (((Object)other is not null) && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(materialIndex, other.materialIndex) && System.Collections.Generic.EqualityComparer<AssetMaterialCustomization>.Default.Equals(materialCustomization, other.materialCustomization) && System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(verticesBufferViewIndex, other.verticesBufferViewIndex) && System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(indicesBufferViewIndex, other.indicesBufferViewIndex) && System.Collections.Generic.EqualityComparer<Int32?>.Default.Equals(normalsBufferViewIndex, other.normalsBufferViewIndex) && System.Collections.Generic.EqualityComparer<Int32?>.Default.Equals(textureCoordinatesBufferViewIndex, other.textureCoordinatesBufferViewIndex) && System.Collections.Generic.EqualityComparer<Int32?>.Default.Equals(vertexColorsBufferViewIndex, other.vertexColorsBufferViewIndex)));

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        protected AssetSubMesh(AssetSubMesh original)
        {
            materialIndex = original.materialIndex;
            materialCustomization = original.materialCustomization;
            verticesBufferViewIndex = original.verticesBufferViewIndex;
            indicesBufferViewIndex = original.indicesBufferViewIndex;
            normalsBufferViewIndex = original.normalsBufferViewIndex;
            textureCoordinatesBufferViewIndex = original.textureCoordinatesBufferViewIndex;
            vertexColorsBufferViewIndex = original.vertexColorsBufferViewIndex;
        }

        public AssetSubMesh() { }
    }
}

namespace Eltador.FileFormats.AssetFormat.Serialization
{
    
    /// <summary>
    /// Value-type bundle of a package id, its definition and lazily loaded buffers and material
    /// packages. Copies of the struct share the same lists and Lazy instances, so a load forced
    /// through one copy is seen by all.
    /// </summary>
    public struct AssetPackage {
        public required Guid Id { get; init; }

        public required Asset AssetDefinition { get; init; }
        public required IReadOnlyList<Lazy<BufferBuilder>> Buffers { get; init; }

        public required IReadOnlyList<Lazy<AssetMaterialPackage>> MaterialPackages { get; init; }

        /// <summary>
        /// Fetches the raw Array for the view and converts it with CastConvertible to an array of
        /// T.
        /// </summary>
        public T[] GetBufferData<T>(int bufferViewIndex) => GetBufferData(bufferViewIndex).CastConvertible<T>();

        /// <summary>
        /// Resolves the view index against the definition's BufferViews, then selects the view's
        /// buffer by BufferIndex. Reading Value runs that buffer's loader on first use, so this
        /// call may open a file and throw its I/O errors; an out-of-range index throws from the
        /// lookup.
        /// </summary>
        public Array GetBufferData(int bufferViewIndex) {
            var view = AssetDefinition.BufferViews[bufferViewIndex];

            return Buffers[view.BufferIndex].Value.GetData(view);
        }
    }
    
    public static class AssetPackageSerializer {

        /// <summary>
        /// Subfolder names shared by Serialize and Deserialize, so both agree where buffer and
        /// material files lie relative to the package root.
        /// </summary>
        public const string BufferDirectory = "buffers";
        public const string MaterialDirectory = "materials";

        /// <summary>
        /// Hands streamFactory relative paths: the definition name at the root, buffers/name and
        /// materials/name. Every stream it returns is disposed here. Returns the definition as
        /// written, including the regenerated views.
        /// </summary>
        public static Asset Serialize(AssetPackage assetPackage, Func<string, Stream> streamFactory) {
            // Rebuilds BufferViews from the builders instead of keeping the stored ones: each
            // builder emits views for its own index i, flattened in buffer order. For example, two
            // views from buffer 0 and one from buffer 1 get indices 0, 1 and 2. The
            // with-expression yields a new definition and leaves assetPackage.AssetDefinition
            // unchanged.
            var asset = assetPackage.AssetDefinition with {
                BufferViews = assetPackage.Buffers.SelectMany((bb, i) => bb.Value.CreateViews(i)).ToArray()
            };

            // The definition stream is closed before any buffer is written, and the using block
            // disposes it even if serialization throws.
            using (var stream = streamFactory(GetAssetDefinitionFilename(assetPackage.Id)))
            {
                AssetFormatSerializer.Serialize(asset, stream);
            }

            // Buffer names from the definition pair with builders by position, so
            // assetPackage.Buffers must follow the same order and have at least as many entries,
            // or indexing throws. Reading Value may load a builder first.
            for (int i = 0; i < asset.Buffers.Length; i++)
            {
                using var stream = streamFactory(CombineWithinDirectory(BufferDirectory, asset.Buffers[i]));
                assetPackage.Buffers[i].Value.Serialize(stream);
            }

            // Materials pair by position the same way; each package stream is copied whole, and
            // both streams are disposed at the end of every iteration.
            for (int i = 0; i < asset.Materials.Length; i++)
            {
                using var source = assetPackage.MaterialPackages[i].Value.GetStream();
                using var destination = streamFactory(CombineWithinDirectory(MaterialDirectory, asset.Materials[i]));
                source.CopyTo(destination);
            }

            return asset;
        }

        /// <summary>
        /// Reads the definition immediately from directory, but buffers and materials only when
        /// their Lazy values are first used. Missing or bad files therefore surface later, through
        /// GetBufferData or Value, not here.
        /// </summary>
        public static AssetPackage Deserialize(Guid packageId, string directory, Func<string, Stream> streamFactory) {
            Asset asset;
            
            using (var stream = streamFactory(Path.Combine(directory, GetAssetDefinitionFilename(packageId)))) {
                asset = AssetFormatSerializer.Deserialize(stream);
            }

            // Groups views by the name of the buffer they point into. A view with an out-of-range
            // BufferIndex throws here, buffers sharing a name share one group, and a buffer
            // without views gets an empty sequence.
            var viewsLookup = asset.BufferViews.ToLookup(v => asset.Buffers[v.BufferIndex]);

            // One Lazy per buffer name. In the default thread-safe mode the loader runs at most
            // once, and an exception it throws is cached and rethrown on every later access. The
            // stream is disposed as soon as the BufferBuilder constructor returns.
            var buffers = asset.Buffers
                .Select(bufferName => new Lazy<BufferBuilder>(() => {
                    using var stream = streamFactory(CombineWithinDirectory(Path.Combine(directory, BufferDirectory), bufferName));

                    return new BufferBuilder(stream, viewsLookup[bufferName]);
                }))
                .ToArray();
            // The query is deferred, and the ToArray below fixes one Lazy per material, so later
            // enumeration creates no new loaders. Each loader names the package after its
            // definition entry and disposes the stream once SetData returns.
            var materialPackages =
                from materialName in asset.Materials
                select new Lazy<AssetMaterialPackage>(() => {
                    using var stream = streamFactory(CombineWithinDirectory(Path.Combine(directory, MaterialDirectory), materialName));
                    var package = new AssetMaterialPackage(materialName);
                    package.SetData(stream);

                    return package;
                });

            return new AssetPackage {
                Id = packageId,
                AssetDefinition = asset,
                Buffers = buffers.ToArray(),
                MaterialPackages = materialPackages.ToArray()
            };
        }

        /// <summary>
        /// Joins the id in its default hyphenated form with _definition.json. Serialize passes this
        /// name bare, while Deserialize prefixes the directory.
        /// </summary>
        public static string GetAssetDefinitionFilename(Guid packageId) => $"{packageId}_definition.json";

        /// <summary>
        /// Both paths are made absolute against the current working directory, with an empty base
        /// treated as '.', and then compared by relative path. For example, base buffers with name
        /// a.bin yields relative a.bin and returns buffers/a.bin. A name of ../a.bin yields
        /// ../a.bin and throws InvalidDataException.
        /// </summary>
        private static string CombineWithinDirectory(string baseDirectory, string fileName) {
            var path = Path.Combine(baseDirectory, fileName);
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            var relative = Path.GetRelativePath(basePath, Path.GetFullPath(path));
            // Rejects the folder itself (an empty name yields '.'), its parent, any climb out
            // through '..', and a result that is still rooted, which GetRelativePath returns when
            // the paths share no root. A rooted fileName makes Path.Combine drop the base, so it
            // fails here unless it points back inside.
            if (relative == "." || relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relative)) {
                throw new InvalidDataException($"File name '{fileName}' does not refer to a file inside '{baseDirectory}'.");
            }
            // Returns the combined path rather than the absolute one, so streamFactory still
            // receives a path relative to its own root.
            return path;
        }
    }
}
