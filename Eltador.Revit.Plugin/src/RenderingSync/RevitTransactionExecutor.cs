/*
 * Keeps an exported render world in step with Revit edits. A full update parses the whole 3D view
 * into a fresh cache. A diff update first cleans a RevitTransaction of stale links, the live
 * camera and ignored elements, then widens its modified set to elements that depend on changed
 * link types, decals, MEP system types and family types. PrepareExportCache then seeds a cache
 * with the current world minus the deleted and modified entries, and the geometry parser fills
 * that cache before it becomes the new world.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using Eltador.Revit.Plugin.Views;
using Eltador.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class RevitTransactionExecutor : IRevitTransactionExecutor
	{
		private readonly RevitGeometryParser _geometryParser;
        private readonly ICadDispatcher _dispatcher;
        private readonly ILogger _logger;
        private readonly RevitTransactionSanitizer _transactionSanitizer;
        private readonly RevitLiveCameraObserver _liveCameraObserver;
        private readonly IMaterialSourceSelector _materialSourceSelector;

		public RevitTransactionExecutor(RevitTransactionSanitizer transactionSanitizer, RevitGeometryParser geometryParser, ICadDispatcher dispatcher, RevitLiveCameraObserver liveCameraObserver, IMaterialSourceSelector materialSourceSelector, ILogger logger)
		{
			_transactionSanitizer = transactionSanitizer;
			_geometryParser = geometryParser;
			_dispatcher = dispatcher;
            _logger = logger;
            _materialSourceSelector = materialSourceSelector;
            _liveCameraObserver = liveCameraObserver;
        }

		/// <summary>
		/// Ignores any previous world: a new cache with an empty decal cache is filled by parsing
		/// the whole view, so decal relations are rebuilt from scratch.
		/// </summary>
		public RevitExportedWorld ExecuteFullUpdate(
			View3D targetView,
			ISynchronizedExportProgress exportProgress,
			System.Threading.CancellationToken cancellationToken)
		{
			using (_dispatcher.ApiState.EnterLongRunningScope())
            using (_logger.BeginScope("---- Starting full update ----", "---- Finished full update ----"))
			{
				var exportCache = new ExportCache
				{
					Decals = new DecalCache(),
				};
				_geometryParser.Export(targetView, exportCache, exportProgress, cancellationToken);
                return exportCache.ToExportedWorld();
			}
		}

		/// <summary>
		/// Returns currentWorld unchanged for a missing or invalid view, and switches to a full
		/// update on request; that path opens its own long-running scope, so it is called before
		/// the one below.
		/// </summary>
		public RevitExportedWorld ExecuteDiffTransaction(
			View3D targetView,
			RevitTransaction transaction,
			RevitExportedWorld currentWorld,
			ISynchronizedExportProgress exportProgress,
			System.Threading.CancellationToken cancellationToken)
		{
			if (targetView is null || !targetView.IsValidObject)
			{
				return currentWorld;
			}

			if (transaction.NeedsFullExport)
			{
				return ExecuteFullUpdate(targetView, exportProgress, cancellationToken);
			}

			using (_dispatcher.ApiState.EnterLongRunningScope())
			{
				return ExecuteDiffTransactionInternal(targetView, transaction, currentWorld, exportProgress, cancellationToken);
			}
		}

		private RevitExportedWorld ExecuteDiffTransactionInternal(
			View3D targetView,
			RevitTransaction transaction,
			RevitExportedWorld currentWorld,
			ISynchronizedExportProgress exportProgress,
			System.Threading.CancellationToken cancellationToken)
		{
			// we need to check this before sanitizing, because links might be part of the ignored elements
			if (transaction.NeedsLinkedProjectCheck)
			{
				// Link instances still in the exported geometry but gone from the document are
				// marked deleted, so ShouldModifyInstance in PrepareExportCache drops the
				// materials that came from them.
				ExecuteLinkedProjectCheck(transaction, targetView, currentWorld.Geometry);
			}

			// Remove camera if modified in live camera mode
			var cameraId = _liveCameraObserver.RevitLiveCameraId;
			// A null id means no live camera is tracked; only the added and modified sets are
			// cleared, so deleting the camera still reaches the export.
			if (cameraId != null)
			{
				transaction.AddedElementIds.Remove(cameraId);
				transaction.ModifiedElementIds.Remove(cameraId);
			}

			// Drops added and modified ids that no longer resolve, belong to another view, lack a
			// category outside family documents, or fall in internal, analytical, annotation or
			// sketch-like model categories; deleted ids are kept.
			_transactionSanitizer.Sanitize(transaction, targetView);
			
			if (transaction.IsEmpty)
			{
				// there have been no actual changes
				return currentWorld;
			}

			// Each Handle step reads the transaction as the earlier steps left it, so reordering
			// them changes which ids the later queries see.
			HandleLinkedProjectChanges(transaction, targetView);

			HandleDecalChanges(transaction, targetView, currentWorld.Decals);

			HandleMepChanges(transaction, targetView.Document);
			HandleTypeChanges(transaction, targetView.Document);

			// Must follow the Handle steps, because entries for every id in the final modified set
			// are dropped here so the parser rebuilds them.
			var exportCache = PrepareExportCache(transaction, currentWorld);

			// Modified materials are rebuilt through the material source selector, not by parsing
			// geometry; each one leaves the modified set, so a material-only edit starts no
			// geometry export.
			void ParseModifiedMaterials()
			{
				if (transaction.ModifiedElementIds.Count == 0)
				{
					return;
				}

				var modifiedMaterials = new FilteredElementCollector(targetView.Document, transaction.ModifiedElementIds)
					.OfClass(typeof(Material))
					.ToElements()
					.OfType<Material>()
					.ToList();
				foreach (var modifiedMaterial in modifiedMaterials)
				{
					var materialId = modifiedMaterial.Id;
					exportCache.Materials[new ExportId(materialId)] =
						_materialSourceSelector.GetMaterialForWorld(modifiedMaterial, (MaterialNode)null);
					transaction.ModifiedElementIds.Remove(materialId);
				}
			}
			
			// PrepareExportCache prunes deleted ids that were never exported, so the transaction
			// can end up empty here; the seeded cache is then already the new world.
			if (transaction.IsEmpty)
			{
				// there have been no actual changes
				return exportCache.ToExportedWorld();
			}

			using (_logger.BeginScope("---- Starting diff update ----", "---- Finished diff update ----"))
			{
				ParseModifiedMaterials();
				// Deletions alone need no parsing, since the seeded cache already lacks them; the
				// parser runs only if added or modified ids remain after material handling.
				if (transaction.AddedElementIds.Count > 0 || transaction.ModifiedElementIds.Count > 0)
				{
					_geometryParser.Export(targetView, exportCache, exportProgress, cancellationToken);
				}

				return exportCache.ToExportedWorld();
			}
		}

		private void ExecuteLinkedProjectCheck(
			RevitTransaction transaction,
			View3D targetView,
			ExportedModelInstance rootInstance)
		{
			var knownLinkedProjects = new FilteredElementCollector(targetView.Document)
				.WhereElementIsNotElementType()
				.OfCategory(BuiltInCategory.OST_RvtLinks)
				.ToElementIds();

			var exportedLinkedProjects = GetLinkedElementIds(rootInstance.Definition);

			// For example, exported links {5, 7} and document links {5} leave 7 to delete.
			var removedLinkedProjects = exportedLinkedProjects.Except(knownLinkedProjects);
			transaction.Delete(removedLinkedProjects);
		}


		/// <summary>
		/// An instance whose id belongs to a linked project adds that link's id and is not
		/// descended into; other instances, including ones without an id, are searched recursively.
		/// Distinct collapses repeats, so two instances from link 5 and a nested one from link 7
		/// give {5, 7}.
		/// </summary>
		private IEnumerable<ElementId> GetLinkedElementIds(ExportedModelDefinition root)
		{
			List<ElementId> elementIds = new List<ElementId>();
			foreach (var instance in root.SubInstances)
            {
                if (instance.Id.HasValue && instance.Id.Id is ElementIdInLinkedProject id)
                {
                    elementIds.Add(id.LinkedProjectId);
                }
                else
                {
                    elementIds.AddRange(GetLinkedElementIds(instance.Definition));
                }
            }
			return elementIds.Distinct();
		}

		/// <summary>
		/// Two rules per MEPSystemType among the ids, matching the duct or the piping system type
		/// parameter; null when there are none, so the caller skips the query.
		/// </summary>
		private LogicalOrFilter ConstructParameterFilter(Document document, HashSet<ElementId> elementIds)
		{
			var filterRules = new List<ElementFilter>();
			var mepTypes = new FilteredElementCollector(document, elementIds)
				.OfClass(typeof(MEPSystemType))
				.ToElementIds();
			foreach (var elementId in mepTypes)
			{
				var ruleEvaluator = new FilterNumericEquals();
				var rule = new FilterElementIdRule(
					new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)),
					ruleEvaluator,
					elementId);
				filterRules.Add(new ElementParameterFilter(rule));
				rule = new FilterElementIdRule(
					new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)),
					ruleEvaluator,
					elementId);
				filterRules.Add(new ElementParameterFilter(rule));
			}

			if (filterRules.Count == 0)
			{
				return null;
			}

			return new LogicalOrFilter(filterRules);
		}

		/// <summary>
		/// All FamilyInstances of each modified FamilySymbol in the whole document, not only the
		/// view, are marked modified, because they take their shape from the type.
		/// </summary>
		private void HandleTypeChanges(RevitTransaction transaction, Document document)
		{
			if (transaction.ModifiedElementIds.Count == 0)
			{
				return;
			}

			var familySymbolIds = new FilteredElementCollector(document, transaction.ModifiedElementIds)
				.OfClass(typeof(FamilySymbol))
				.ToElementIds();
			if (familySymbolIds.Count == 0)
			{
				return;
			}

			var rule = new LogicalOrFilter(
				familySymbolIds
					.Select(familySymbolId => new FamilyInstanceFilter(document, familySymbolId))
					.ToList<ElementFilter>());

			var instances = new FilteredElementCollector(document).WherePasses(rule);

			transaction.Modify(instances.ToElementIds().ToList());
		}

		/// <summary>
		/// Marks every non-type element whose duct or piping system type is a modified MEP system
		/// type.
		/// </summary>
		private void HandleMepChanges(RevitTransaction transaction, Document document)
		{
			if (transaction.ModifiedElementIds.Count == 0)
			{
				return;
			}

			var parameterFilter = ConstructParameterFilter(document, transaction.ModifiedElementIds);
			if (parameterFilter != null)
			{
				transaction.Modify(
					new FilteredElementCollector(document)
						.WhereElementIsNotElementType()
						.WherePasses(parameterFilter)
						.ToElementIds().ToList());
			}
		}

		private void HandleLinkedProjectChanges(RevitTransaction transaction, View3D targetView)
		{
			var linksWithModifiedLinkType = LinkedProjectsWithModifiedLinkType(transaction, targetView.Document);
			transaction.Modify(linksWithModifiedLinkType);
		}

		/// <summary>
		/// Link instances are matched by type id, so editing a link type marks every instance of it
		/// modified; returns empty without querying when nothing is modified.
		/// </summary>
		private HashSet<ElementId> LinkedProjectsWithModifiedLinkType(RevitTransaction transaction, Document document)
		{
			var result = new HashSet<ElementId>();
			if (transaction.ModifiedElementIds.Count == 0)
			{
				return result;
			}

			var linkedProjects = new FilteredElementCollector(document)
				.WhereElementIsNotElementType()
				.OfCategory(BuiltInCategory.OST_RvtLinks)
				.ToElements();

			foreach (var linkedProject in linkedProjects)
			{
				if (transaction.ModifiedElementIds.Contains(linkedProject.GetTypeId()))
				{
					result.Add(linkedProject.Id);
				}
			}

			return result;
		}

		/// <summary>
		/// Re-exports hosts of changed decals: decals whose type changed, elements now behind added
		/// or modified decals, and elements the cache recorded behind modified or deleted decals.
		/// The type step runs first.
		/// </summary>
		private void HandleDecalChanges(RevitTransaction transaction, View3D targetView, DecalCache decals)
		{
			var decalsWithModifiedTypeIds = DecalsWithModifiedDecalType(transaction, targetView.Document, decals);
			transaction.Modify(decalsWithModifiedTypeIds);

			var elementsWithAddedDecal = ElementsWithAddedDecal(transaction, targetView);
			var elementsWithModifiedDecal = ElementsWithModifiedDecal(transaction, targetView, decals);
			var elementsWithRemovedDecal = ElementsWithRemovedDecal(transaction, decals);

			transaction.Modify(elementsWithAddedDecal);
			transaction.Modify(elementsWithModifiedDecal);
			transaction.Modify(elementsWithRemovedDecal);
		}

		private HashSet<ElementId> DecalsWithModifiedDecalType(RevitTransaction transaction, Document document, DecalCache decals)
		{
			var result = new HashSet<ElementId>();
			if (transaction.ModifiedElementIds.Count == 0)
			{
				return result;
			}

			var decalTypeIds = new FilteredElementCollector(document, transaction.ModifiedElementIds)
				.WhereElementIsElementType()
				.ToElementIds();

			foreach (var decalTypeId in decalTypeIds)
			{
				foreach (var decalId in decals.GetDecalsOfType(decalTypeId))
				{
					result.Add(decalId);
				}
			}

			return result;
		}

		private ICollection<ElementId> ElementsWithAddedDecal(RevitTransaction transaction, View3D targetView)
		{
			var addedDecalIds = FilterForDecals(targetView.Document, transaction.AddedElementIds);
			return ElementsBehindDecals(targetView, addedDecalIds);
		}

		/// <summary>
		/// A moved decal affects both the elements behind it now and those it left; the current
		/// ones are queried before the cached entries are removed.
		/// </summary>
		private ICollection<ElementId> ElementsWithModifiedDecal(RevitTransaction transaction, View3D targetView, DecalCache decals)
		{
			var modifiedDecalIds = FilterForDecals(targetView.Document, transaction.ModifiedElementIds);
			var ids = new List<ElementId>(ElementsBehindDecals(targetView, modifiedDecalIds));
			ids.AddRange(PreviousElementsBehindDecals(decals, transaction.ModifiedElementIds));
			return ids;
		}

		private ICollection<ElementId> ElementsWithRemovedDecal(RevitTransaction transaction, DecalCache decals)
		{
			return PreviousElementsBehindDecals(decals, transaction.DeletedElementIds);
		}

		private ICollection<ElementId> FilterForDecals(Document document, ICollection<ElementId> elementIds)
		{
			if (elementIds.Count == 0)
			{
				return Array.Empty<ElementId>();
			}

			return new FilteredElementCollector(document, elementIds)
				.WhereIsDecal()
				.ToElementIds();
		}

		/// <summary>
		/// Only non-type elements visible in the target view are tested against the filter
		/// ViewUtils builds for these decals.
		/// </summary>
		private ICollection<ElementId> ElementsBehindDecals(View3D targetView, ICollection<ElementId> decalIds)
		{
			if (decalIds.Count == 0)
			{
				return Array.Empty<ElementId>();
			}

			var filter = ViewUtils.FilterForElementsBehindDecals(targetView.Document, targetView, decalIds);
			return new FilteredElementCollector(targetView.Document, targetView.Id)
				.WhereElementIsNotElementType()
				.WherePasses(filter)
				.ToElementIds();
		}

		/// <summary>
		/// Returns the cached elements for each given id and removes that id from the cache, so the
		/// old relation is not reported again.
		/// </summary>
		private ICollection<ElementId> PreviousElementsBehindDecals(DecalCache decals, ICollection<ElementId> elementIds)
		{
			var elementBehindDecalIds = new List<ElementId>();

			foreach (var elementId in elementIds)
			{
				foreach (var decalId in decals.GetElementsWithDecal(elementId))
				{
					decals.Remove(elementId);
					elementBehindDecalIds.Add(decalId);
				}
			}

			return elementBehindDecalIds;
		}

		/// <summary>
		/// Materials from modified or deleted linked projects are dropped. A deleted id that
		/// matches an exported element or material removes that entry and stays in the transaction;
		/// an unmatched one leaves it. Modified ids drop their entries. For example, elements {A,
		/// B}, material {M}, deleted {B, X}, modified {A} give a cache holding only M, with deleted
		/// {B}. Decals carry over from the current world.
		/// </summary>
		private ExportCache PrepareExportCache(RevitTransaction transaction, RevitExportedWorld currentWorld)
		{
			var oldElements = currentWorld.Geometry.Definition.SubInstances.ToDictionary(i => i.Id, i => i);
			var oldMaterials = new Dictionary<ExportId, WorldGraphMaterial>(currentWorld.Materials);

			// Handle transactions for linked project changes
			bool ShouldModifyInstance(ExportId x)
			{
				if (x.Id is ElementIdInLinkedProject fromLinkedProject)
				{
					return ShouldModify(fromLinkedProject.LinkedProjectId);
				}
                return false;

                bool ShouldModify(ElementId id) => transaction.ModifiedElementIds.Contains(id)
                                                || transaction.DeletedElementIds.Contains(id);
			}

			// Remove materials drawn from a modified or deleted linked project
			// will be reapplied when reparsed
			foreach (var instanceId in oldMaterials.Keys.Where(ShouldModifyInstance).ToList())
			{
				oldMaterials.Remove(instanceId);
			}
			
			// remove all resources that will not be exported this round (just to be sure)
			// remove deleted ids from the transaction, they are not used by the export anymore
			transaction.DeletedElementIds.RemoveWhere(elementId =>
			{
				var exportId = new ExportId(elementId);
				if (oldElements.Remove(exportId))
				{ 
					return false;
				}

				if (oldMaterials.Remove(exportId))
				{
					return false;
				}
				
				return true;
			});
			// modified instances and materials are dropped so they get exported again
			foreach (var elementId in transaction.ModifiedElementIds)
			{
				var exportId = new ExportId(elementId);
				oldElements.Remove(exportId);
				oldMaterials.Remove(exportId);
			}
			
			var exportCache = new ExportCache();
			exportCache.Decals = currentWorld.Decals;
			foreach (var kvp in oldElements)
			{
				exportCache.Elements.Add(kvp.Key, kvp.Value);
			}

			foreach (var kvp in oldMaterials)
			{
				exportCache.Materials.Add(kvp.Key, kvp.Value);
			}
			
			return exportCache;
		}
	}
}
