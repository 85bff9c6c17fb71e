/*
 * Lists the asset and variant ids whose download failed.
 */
using System;
using System.Collections.Generic;

namespace Eltador.WorldTransfer;

public class AssetDownloadFailedEventArgs : EventArgs
{
	public IReadOnlyCollection<Guid> AssetIds { get; init; }

	public IReadOnlyCollection<Guid> VariantIds { get; init; }
}
