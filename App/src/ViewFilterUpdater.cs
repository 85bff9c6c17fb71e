/*
 * Filters tracked element changes for a 3D view by removing, from the added and modified ID sets,
 * each element that is missing, uncategorized, owned by another view, or in an excluded category.
 * A private scope object holds the document and view ID so its predicate can call back into
 * IsExcluded for each ID.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace App
{
	public class ViewFilterUpdater
	{
		private readonly ILogger2 logger;

		public ViewFilterUpdater(ILogger2 logger)
		{
			this.logger = logger;
		}

		public void RefreshViewElements(ElementChangeTracker changes, View3D view)
		{
			ElementRefreshScope scope = new ElementRefreshScope();
			scope.owner = this;
			scope.Document = view.Document;
			scope.ViewId = view.Id;
			scope.RemoveExcludedIds(changes.AddedElementIds);
			scope.RemoveExcludedIds(changes.ModifiedElementIds);
		}

		private bool IsExcluded(ElementId elementId, ElementId viewId, Document document)
		{
			Element element = document.GetElement(elementId);
			if (element == null || element.Category == null)
			{
				return true;
			}
			// View-specific elements are kept only when this view owns them.
			if (element.ViewSpecific && element.OwnerViewId != viewId)
			{
				return true;
			}
			CategoryType categoryType = element.Category.CategoryType;
			switch (categoryType)
			{
			case CategoryType.Annotation:
			case CategoryType.Internal:
			case CategoryType.AnalyticalModel:
				return true;
			case CategoryType.Model:
			{
				string name = element.Category.Name;
				// A model category is excluded only if its name matches one of four embedded
				// strings; every other model category is kept.
				if (!(name == EmbeddedStrings.GetString(11675)) && !(name == EmbeddedStrings.GetString(11686)) && !(name == EmbeddedStrings.GetString(11701)))
				{
					return name == EmbeddedStrings.GetString(11726);
				}
				return true;
			}
			default:
				return false;
			}
		}

		private sealed class ElementRefreshScope
		{
			public ViewFilterUpdater owner;

			public ElementId ViewId;

			public Document Document;

			internal void RemoveExcludedIds(HashSet<ElementId> elementIds)
			{
				elementIds.RemoveWhere(ShouldRemove);
			}

			internal bool ShouldRemove(ElementId elementId)
			{
				return owner.IsExcluded(elementId, ViewId, Document);
			}
		}
	}
}
