using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.FileFormats;
using Eltador.RendererApi.DataModel;
using GlmSharp;

namespace Eltador.RendererAssetLibrary
{
	/// <summary>
	/// Record for profiling and identifying assets placed in the model.
	/// </summary>
	public record AssetPlacementDefinition
	{
		/// <summary>
		/// Gets the source repository type of the asset.
		/// </summary>
		public Eltador.Assets.AssetSourceType Source { get; init; }

		/// <summary>
		/// Gets the catalog ID of the asset.
		/// </summary>
		public Guid AssetId { get; init; }

		/// <summary>
		/// Gets the variant ID of the asset.
		/// </summary>
		public Guid VariantId { get; init; }

		/// <summary>
		/// Gets the name of the asset.
		/// </summary>
		public string Name { get; internal init; }

		/// <summary>
		/// Gets the customizations applied to the asset.
		/// </summary>
		public string Customizations { get; init; }

		/// <summary>
		/// Gets the triangulated bounding box of the asset.
		/// </summary>
		public AssetOutline Outline { get; init; }

		/// <summary>
		/// Creates a new placement definition.
		/// </summary>
		/// <param name="sourceType">Source repository type of the asset.</param>
		/// <param name="assetId">Catalog ID of the asset.</param>
		/// <param name="variantId">Variant ID of the asset.</param>
		/// <param name="name">Name of the asset.</param>
		/// <param name="outline">Triangulated bounding box of the asset.</param>
		/// <param name="customizations">Customizations applied to the asset.</param>
		public AssetPlacementDefinition(
			Eltador.Assets.AssetSourceType sourceType,
			Guid assetId,
			Guid variantId,
			string name,
			AssetOutline outline,
			string customizations = null
		)
		{
			// Customizations may stay null. VariantId, Source and Customizations together form the
			// model cache key, while AssetId and Name do not, so definitions differing only in
			// those two share a cached model.
			Source = sourceType;
			AssetId = assetId;
			VariantId = variantId;
			Name = name;
			Customizations = customizations;
			Outline = outline;
		}

		/// <summary>
		/// Creates placeholder geometry from the outline of the asset.
		/// </summary>
		public PlaceholderData ToPlaceholderData()
		{
			PlaceholderData data = new PlaceholderData();

			// Outline must be set before this call. TriangleIndices point into Points, so the
			// vertices are copied in their original order.
			data.Vertices.AddRange(Outline.Points);
			// NumIndices matches the count in the single collector added below, because that
			// collector holds every triangle index.
			data.NumIndices = Outline.TriangleIndices.Length;

			IndexCollector collector = new IndexCollector(-1, -1);
			collector.Indices.AddRange(Outline.TriangleIndices);
			data.IndexCollectors.Add(collector);
			return data;
		}

		/// <summary>
		/// Converts <paramref name="definition"/> to a model cache key.
		/// </summary>
		/// <param name="definition">Placement definition.</param>
		public static explicit operator Renderer.AssetModelKey(AssetPlacementDefinition definition) => new(definition.VariantId, definition.Source, definition.Customizations);
	}
}
