using System;
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.WorldExport;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction {
	/// <summary>
	///     Modifiable version of a world tree that is pre-loaded with the Sollavex state.
	///     <remarks>
	///         This class is glue code to group together modifiable world tree classes from multiple submodules under a class
	///         that
	///         the base code will recognize. Therefore, this class itself should perform the least amount of operation itself.
	///         Delegate the work to the more specialized submodule classes. This way, the code is much better testable and
	///         maintainable.
	///     </remarks>
	/// </summary>
	public class SollavexModifiableWorldTree : ModifiableWorldTree, ISollavexModifiableWorldTree {
		private readonly IWorldTreeModifications _worldTreeModifications;
		private readonly IAssetWorldTreeModifications _assetWorldTreeModifications;

		/// <summary>
		/// Tessellations persist across batches; each Apply replaces the whole dictionary rather
		/// than mutating it.
		/// </summary>
		private ExportedTessellations Tessellations { get; set; } = new(new Dictionary<VgsId, ExportedTessellation[]>());

		public SollavexModifiableWorldTree(
			IWorldTreeModifications worldTreeModifications,
			Func<ISollavexModifiableWorldTree, IAssetWorldTreeModifications> assetModificationsFactory) {
			_worldTreeModifications = worldTreeModifications;
			// The factory receives this tree while the constructor is still running, so it must
			// not rely on state set after this line.
			_assetWorldTreeModifications = assetModificationsFactory(this);
		}

		public void Apply(SollavexWorldTreeDelta worldTreeDelta) {
			// Tessellations are updated first because ApplyDelta resolves new objects and mesh
			// lights against the updated set.
			Tessellations = _worldTreeModifications.ApplyTessellations(Tessellations, worldTreeDelta);
			ExportedModelDefinition newRoot = _worldTreeModifications.ApplyDelta(
				RootInstance.Definition,
				worldTreeDelta,
				Tessellations);
			// The asset modifications run after the root is replaced, so they see the new tree.
			Replace(RootInstance.Definition, newRoot);
			_assetWorldTreeModifications.Apply(worldTreeDelta);
		}

		public bool ApplyLayerVisibility(LayerVisibilityChanged[] changedLayers) =>
			_assetWorldTreeModifications.ApplyLayerVisibility(changedLayers);
	}
}
