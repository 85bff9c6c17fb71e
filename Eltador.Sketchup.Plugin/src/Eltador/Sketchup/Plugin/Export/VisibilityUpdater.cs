/*
 * Applies hidden geometry, objects, layers and layer folders to an exported world tree by
 * rewriting the IsVisible and IsLayerVisible flags of its instances and faces. A null array leaves
 * that category unchanged, while any non-null array, even an empty one, is applied. Entity
 * visibility is judged against the ids directly under the root definition, and layer visibility
 * against hidden layers plus all layers found recursively in hidden folders.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.WorldExport;

namespace Eltador.Sketchup.Plugin.Export
{
	public static class VisibilityUpdater
	{
		public static void SetHiddenEntitiesAndLayers(IModifiableWorldTree world,
			IEntity[] hiddenGeometry, IEntity[] hiddenObjects, ILayer[] hiddenLayers,
			ILayerFolder[] hiddenLayerFolders)
		{
			HashSet<ExportId> topLevelIds;
			if (hiddenGeometry != null || hiddenObjects != null)
			{
				ExportedModelDefinition definition = world.RootInstance.Definition;
				IEnumerable<ExportId> subInstanceIds = definition.SubInstances.Select(x => x.Id);
				// Casting Content to ExportedGeometry throws if the root definition holds another
				// kind of content; this runs only when object or geometry hiding is requested.
				IEnumerable<ExportId> geometryIds = ((ExportedGeometry)definition.Content).Faces.Select(x => x.Id);

				topLevelIds = new HashSet<ExportId>(subInstanceIds.Concat(geometryIds));
			}
			else
				topLevelIds = new HashSet<ExportId>();

			var hiddenGeometryIds = new HashSet<ExportId>(ToExportIds(hiddenGeometry));
			var hiddenObjectIds   = new HashSet<ExportId>(ToExportIds(hiddenObjects));
			var hiddenLayerIds    = new HashSet<ExportId>(ToExportIds(hiddenLayers));
			hiddenLayerIds.UnionWith(ToExportIds(GetHiddenLayersFromFolders(hiddenLayerFolders)));

			world.UpdateAll(
				x => x,
				instance =>
				{
					// Instances matching SketchupExportIdGeneratorForExternalDocument.Id are
					// returned unchanged, so none of these rules touch them.
					if (instance.Id.Id is SketchupExportIdGeneratorForExternalDocument.Id)
						return instance;

					bool isVisible = UpdateIsVisibleOnTopLevel(instance.Id, instance.IsVisible);
					bool isLayerVisible = UpdateIsVisibleOfLayer(instance.Layer, instance.IsLayerVisible);
					return isVisible != instance.IsVisible || isLayerVisible != instance.IsLayerVisible
						? instance with {IsVisible = isVisible, IsLayerVisible = isLayerVisible}
						: instance;
				},
				face =>
				{
					// Only faces directly under the root go through the top-level rules and nested
					// faces keep IsVisible, whereas every instance goes through them.
					bool isVisible = topLevelIds.Contains(face.Id)
						? UpdateIsVisibleOnTopLevel(face.Id, face.IsVisible)
						: face.IsVisible;

					bool isLayerVisible = UpdateIsVisibleOfLayer(face.Layer, face.IsLayerVisible);
					return isVisible != face.IsVisible || isLayerVisible != face.IsLayerVisible
						? face with {IsVisible = isVisible, IsLayerVisible = isLayerVisible}
						: face;
				});

			// With both lists given, any id not in hiddenObjectIds becomes visible; with only
			// objects, ids outside the top level follow hiddenObjectIds; with only geometry,
			// top-level ids follow hiddenGeometryIds; every other id keeps its old flag.
			bool UpdateIsVisibleOnTopLevel(ExportId id, bool oldIsVisible)
			{
				bool hideModels = hiddenObjects != null;
				bool hideGeometry = hiddenGeometry != null;

				if (hideGeometry && hideModels) return !hiddenObjectIds.Contains(id);
				if (!hideGeometry && hideModels)
					return !topLevelIds.Contains(id) ? !hiddenObjectIds.Contains(id) : oldIsVisible;
				if (hideGeometry && !hideModels)
					return !topLevelIds.Contains(id) ? oldIsVisible : !hiddenGeometryIds.Contains(id);
				return oldIsVisible;
			}

			bool UpdateIsVisibleOfLayer(ExportId? layerId, bool oldIsLayerVisible)
			{
				// Once either layer list is given, an entity without a layer, or whose layer is
				// not hidden, becomes layer-visible again.
				if (hiddenLayers == null && hiddenLayerFolders == null) return oldIsLayerVisible;
				return !layerId.HasValue || !hiddenLayerIds.Contains(layerId.Value);
			}
		}

		private static IEnumerable<ExportId> ToExportIds(IEnumerable<IEntity> entities)
		{
			// A null list becomes an empty sequence, so the hash sets above can always be built.
			return entities?.Select(x => new ExportId(x.Id)) ?? new ExportId[0];
		}

		private static HashSet<ILayer> GetHiddenLayersFromFolders(ILayerFolder[] hiddenLayerFolders)
		{
			var hiddenLayers = new HashSet<ILayer>();
			if (hiddenLayerFolders == null) return hiddenLayers;

			foreach (ILayerFolder folder in hiddenLayerFolders)
			{
				hiddenLayers.UnionWith(folder.Layers);
				hiddenLayers.UnionWith(GetHiddenLayersFromFolders(folder.Folders));
			}

			return hiddenLayers;
		}
	}
}
