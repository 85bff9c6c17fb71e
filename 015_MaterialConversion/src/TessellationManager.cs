using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// Manages the tessellations of the root instance (block instance directly placed on a sheet) and its definition.
	/// </summary>
	public sealed class TessellationManager: TessellationBase, IMeshProvider, IInstanceTracker
	{

		#region - Fields

		/// <summary>
		/// Scene translator.
		/// </summary>
		readonly ISceneTranslator Translator;

		#endregion

		#region - Initialization

		/// <summary>
		/// Construct a tessellation manager.
		/// </summary>
		/// <param name="translator">Scene translator.</param>
		public TessellationManager(ISceneTranslator translator)
		{
			Translator = translator;
			Tessellations = new Dictionary<VgsId, IReadOnlyList<ObjectDefinition>>();
		}

		#endregion

		#region - Exposed Methods

		internal Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> Tessellations { get; private set; }

		/// <summary>
		/// Update the world tessellation from a set of scene changes.
		/// </summary>
		/// <param name="changes">Scene changes.</param>
		public void UpdateTessellation(SceneChangeSet changes)
		{
			// The cache passed to the translator replaces Tessellations once the call returns, so
			// entries for objects left out of this change set are carried over only if
			// SafelyGetValue keeps them.
			var originalTessellations = Translator.SafelyGetValue(Tessellations, changes);

			// let's grab out our newly generated workspace objects and tesselations
			var workspaceObjs = Translator.TessellateWorldObject(RootInstance.Definition, changes, originalTessellations);
			// Assigned after tessellation, so any entries the translator adds to the passed
			// dictionary during the call are kept.
			Tessellations = originalTessellations;

			// RootInstance must be set before this is called, since its Definition is read without
			// a null check.
			SetWorldTessellation(RootInstance.Definition, workspaceObjs);
		}

		/// <summary>
		/// True if the root instance has path sub-instances.
		/// </summary>
		/// <returns>True if it has sub-instances.</returns>
		public bool HasSubInstances()
		{
			// Any null along the chain makes the comparison false, not an exception.
			return RootInstance?.Definition?.SubInstances?.Length > 0;
		}

		#endregion

		#region - Overrides

		public override void Reset()
		{
			base.Reset();
			// Replaces the cache instead of clearing it, so a dictionary already handed out keeps
			// its old entries.
			Tessellations = new Dictionary<VgsId, IReadOnlyList<ObjectDefinition>>();
		}

		#endregion

	}
}
