/*
 * Remembers, for each component definition on the model's active path, the edit transform reported
 * when that definition was the innermost open entity. SketchUp observer callbacks drive it. Active
 * path changes, undo and redo call Update, while activating, creating or opening a model resets
 * the cache and observes that model. GetEditTransform looks up a definition and falls back to
 * identity.
 */
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Sketchup.Plugin.Export
{
	public class EditTransformCache : IEditTransformCache, IModelObserver, IAppObserver
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Keyed by the definition of each opened group or instance. An entry survives only while
		/// its entity stays in the common prefix of successive active paths.
		/// </summary>
		private readonly Dictionary<IComponentDefinition, dmat4> _globalTransforms = new Dictionary<IComponentDefinition, dmat4>();
		private IEntity[] _lastActivePath;

		public EditTransformCache(ISketchup sketchup, ILogger logger)
		{
			_logger = logger;
			// Registers for app events and starts tracking the model that is active at
			// construction.
			sketchup.AddObserver(this);
			ObserveModel(sketchup.ActiveModel);
		}

		public dmat4 GetEditTransform(IEntitiesHost entitiesHost)
			=> entitiesHost is IComponentDefinition definition && _globalTransforms.TryGetValue(definition, out var globalTransform)
			? globalTransform
			: dmat4.Identity;

		private void ObserveModel(IModel model)
		{
			Reset();
			model.AddObserver(this);
		}

		private void Reset()
		{
			_lastActivePath = Array.Empty<IEntity>();
			_globalTransforms.Clear();
		}

		private void Update(IModel model)
		{
			var newActivePath = model.ActivePath;

			// Length of the shared leading part, e.g. old [A, B] and new [A, C] share 1.
			var differencePoint = GetCommonPrefixLength(_lastActivePath, newActivePath);

			if (differencePoint == 0)
			{
				_globalTransforms.Clear();
			}
			else
			{
				// Prefix elements are equal in both paths, so their definitions keep their
				// transforms and all other entries are dropped.
				var stillValidDefinitions = new HashSet<IComponentDefinition>(_lastActivePath.Take(differencePoint).Select(GetDefinition));

				foreach (var definition in _globalTransforms.Keys.Where(x => !stillValidDefinitions.Contains(x)).ToList())
				{
					_globalTransforms.Remove(definition);
				}
			}

			if (newActivePath.Length != 0)
			{
				var lastEntityInActivePath = newActivePath.Last();
				var definition = GetDefinition(lastEntityInActivePath);
				// Only the innermost entity gets a fresh transform, since the model exposes a
				// single EditTransform for the current path.
				_globalTransforms[definition] = model.EditTransform;
			}

			// The path went more than one level past the shared prefix, e.g. [A] to [A, X, Y], so
			// X's definition has no recorded transform and gets identity.
			if (newActivePath.Length > differencePoint + 1)
			{
				_logger.LogWarning($"Active Path changed from {Format(_lastActivePath)} to {Format(newActivePath)}");
			}

			_lastActivePath = newActivePath;
		}

		private int GetCommonPrefixLength(IEntity[] path1, IEntity[] path2)
		{
			var minLength = Math.Min(path1.Length, path2.Length);
			for (var i = 0; i < minLength; i++)
			{
				if (!Equals(path1[i], path2[i]))
				{
					return i;
				}
			}

			return minLength;
		}

		private IComponentDefinition GetDefinition(IEntity entity)
			=> entity is IGroup group ? group.Definition : ((IComponentInstance)entity).Definition;

		private string Format(IEnumerable<IEntity> activePath) => string.Join(" -> ", activePath);

		//Basic IModelObserver impl
		public void OnActivePathChanged(IModel model) => Update(model);
		public void OnPreSaveModel(IModel model) { }
		public void OnPostSaveModel(IModel model) { }
		public void OnTransactionAbort(IModel model) { }
		public void OnTransactionCommit(IModel model) { }
		public void OnTransactionEmpty(IModel model) { }
		public void OnTransactionRedo(IModel model) => Update(model);
		public void OnTransactionStart(IModel model) { }
		public void OnTransactionUndo(IModel model) => Update(model);

		//We need this because active path has very specific meaning (model was edited while some entities where opened)
		public void OnActivateModel(IModel model) => ObserveModel(model);
		public void OnNewModel(IModel model) => ObserveModel(model);
		public void OnOpenModel(IModel model) => ObserveModel(model);

		//Unused IAppObserver
		public void OnQuit() { }
	}
}
