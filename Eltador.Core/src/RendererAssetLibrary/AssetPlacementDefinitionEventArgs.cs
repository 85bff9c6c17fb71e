using System;
using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary
{
	/// <summary>
	/// Event arguments for events which report creating or destroying an asset.
	/// </summary>
	public class AssetPlacementDefinitionEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the instance ID of the entity for which the event was triggered.
		/// </summary>
		public RendererInstanceId SourceEntity { get; init; }

		/// <summary>
		/// Gets additional information about the requested or destroyed asset.
		/// </summary>
		public AssetPlacementDefinition Definition { get; init; }
	}
}
