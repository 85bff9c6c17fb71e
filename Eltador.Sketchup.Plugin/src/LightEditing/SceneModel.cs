/*
 * Holds per-scene editing state: the current model, undo/redo and removed-definition flags, and
 * change sets for geometry, materials and layers. The change sets are created once and exposed
 * without setters, so callers can change their contents but cannot replace them.
 */
namespace LightEditing
{
	public class SceneModel
	{
		private SketchupModel _model;
		/// <summary>
		/// Both flags start false and change only through their public setters.
		/// </summary>
		private bool _isUndoRedo = false;
		private bool _hasRemovedDefinition = false;

		private readonly EntityChangeSet _geometryHandler = new EntityChangeSet();
		private readonly MaterialChangeSet _materialHandler = new MaterialChangeSet();
		private readonly LayerChangeSet _layerHandler = new LayerChangeSet();

		public SketchupModel Model
		{
			get { return _model; }
			set { _model = value; }
		}

		public EntityChangeSet Geometry
		{
			get { return _geometryHandler; }
		}

		public MaterialChangeSet Materials
		{
			get { return _materialHandler; }
		}

		public LayerChangeSet Layers
		{
			get { return _layerHandler; }
		}

		public bool IsUndoRedo
		{
			get { return _isUndoRedo; }
			set { _isUndoRedo = value; }
		}

		public bool HasRemovedDefinition
		{
			get { return _hasRemovedDefinition; }
			set { _hasRemovedDefinition = value; }
		}
	}
}
