/*
 * Pairs one site metadata key with its renderer items and their current send and visibility state.
 */
using System.Collections.Generic;
using Eltador.SiteContext.DataTypes;

namespace Eltador.SiteContext;

internal class MetadataVisualization
{
	public SiteContextMetaData Data { get; init; } = null!;

	public ItemState State { get; set; }

	public IReadOnlyCollection<SiteContextRendererItem> Items { get; set; }
}
