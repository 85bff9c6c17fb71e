/*
 * Works out which graphic overrides apply to an element in a Revit view, from three sources: the
 * element's own override read straight from the view, its category override (with stairs
 * subcategories and curtain wall panels or mullions redirected to another category), and view
 * filter overrides. Initialize must run before IsSolidFillPattern or GetFilterOverride, because it
 * collects the document's solid fill pattern ids and builds an element-to-filter-override map once
 * per view. The map holds one filter's settings per element, chosen by filter order, and elements
 * no enabled filter matches get a default settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class GraphicsOverrideProvider : IGraphicsOverrideProvider
	{
		/// <summary>
		/// Ids of the fill patterns in the view's document whose pattern is a solid fill; stays
		/// null until Initialize runs.
		/// </summary>
		List<ElementId> _solidFillPatternIds;
		/// <summary>
		/// One entry per element id, holding the settings of a single winning filter; overrides
		/// from several matching filters are not merged.
		/// </summary>
		Dictionary<ElementId, OverrideGraphicSettings> _elementsWithFilterOverride;

		public void Initialize(View view)
		{
			var collector = new FilteredElementCollector(view.Document);
			_solidFillPatternIds = collector
				.OfClass(typeof(FillPatternElement))
				.Cast<FillPatternElement>()
				.Where(fp => fp.GetFillPattern().IsSolidFill)
				.Select(fp => fp.Id)
				.ToList();

			// Recreated on each Initialize so entries from an earlier view do not carry over.
			_elementsWithFilterOverride = new Dictionary<ElementId, OverrideGraphicSettings>();
			GetElementsWithFilterOverride(view);
		}

		public bool IsSolidFillPattern(ElementId patternId)
		{
			return _solidFillPatternIds.Contains(patternId);
		}

		public OverrideGraphicSettings GetElementOverride(View view, ElementId elementId)
		{
			return view.GetElementOverrides(elementId);
		}

		public OverrideGraphicSettings GetFilterOverride(ElementId elementId)
		{
			// A new default settings object is returned instead of null when no enabled filter
			// matched, so callers can read it without a null check.
			return _elementsWithFilterOverride.TryGetValue(elementId, out var settings) ? settings : new OverrideGraphicSettings();
		}

		public OverrideGraphicSettings GetCategoryOverride(View view, Element element)
		{
			if (element == null)
				return null;

			var category = element.Category;
			var parent = category.Parent;
			// An element whose category's parent is Stairs, meaning a stairs subcategory, takes
			// the Stairs category override instead of its own subcategory's.
			if (parent != null && parent.Id == new ElementId(BuiltInCategory.OST_Stairs))
				category = parent;

			var categoryOverride = view.GetCategoryOverrides(category.Id);

			// Elements in Revit can have an override by the category they belong to, an override by the element they belong to, and an override by the filters that apply to it.
			// Elements in a curtain wall, host, or one of their subcategories additionally is implicitly overridden by the curtain wall category.

			if (!IsCurtainWallElement(element, out var curtainWall))
				return categoryOverride;

			var curtainWallCategoryId = curtainWall?.Category?.Id;
			// The host's category override replaces the element's own outright; if the host has no
			// category, the element's own category override is kept.
			return curtainWallCategoryId == null ? categoryOverride : view.GetCategoryOverrides(curtainWallCategoryId);
		}

		void GetElementsWithFilterOverride(View view)
		{
			// Get a dictionary of all element ids and their corresponding filter override in this given view.
			// The filters are applied in reverse order, so that the first filter's override wins.

			var sourceFilters = RevitMultiVersion.GetOrderedFilters(view);
			// Example: filters A then B in order both match element 5; B is visited first and
			// writes its settings, then A overwrites them, so A's settings remain.
			foreach (var filterId in sourceFilters.Reverse())
			{
				// Disabled filters are skipped entirely, so they neither add nor overwrite
				// entries.
				if (!RevitMultiVersion.GetIsFilterEnabled(view, filterId))
					continue;
				var settings = view.GetFilterOverrides(filterId);
				var filter = view.Document.GetElement(filterId);
				// Filter elements that are neither selection nor parameter filters are ignored.
				if (filter is SelectionFilterElement selectionFilter)
				{
					// Selection filter ids are stored as listed, without checking that the
					// elements appear in this view.
					foreach (var id in selectionFilter.GetElementIds())
						_elementsWithFilterOverride[id] = settings;
				}
				else if (filter is ParameterFilterElement parameterFilter)
				{
					var categories = parameterFilter.GetCategories();
					var elementFilter = RevitMultiVersion.GetElementFilter(parameterFilter);
					foreach (var id in GetFilteredElements(view, categories, elementFilter))
						_elementsWithFilterOverride[id] = settings;
				}
			}
		}

		/// <summary>
		/// Returns ids of elements collected in this view that belong to any filter category or one
		/// of its subcategories and, when an element filter is given, also pass it.
		/// </summary>
		static IEnumerable<ElementId> GetFilteredElements(View view, IEnumerable<ElementId> filterCategories, ElementFilter elementFilter)
		{
			var collector = new FilteredElementCollector(view.Document, view.Id);
			var categoryFilters = new List<ElementFilter>();
			foreach (var catId in filterCategories)
			{
				var builtInCategory = RevitMultiVersion.GetCategory(view.Document, catId);
				categoryFilters.Add(new ElementCategoryFilter(catId));
				// Subcategories are added so elements assigned to a subcategory of a filter
				// category also match.
				categoryFilters.AddRange(builtInCategory.SubCategories.Cast<Category>()
					.Select(subCategory => new ElementCategoryFilter(RevitMultiVersion.GetId(subCategory))));
			}

			var combinedCategoryFilter = new LogicalOrFilter(categoryFilters);
			var filteredCollector = collector.WherePasses(combinedCategoryFilter);

			// A null element filter means the match is by category alone.
			if (elementFilter != null)
				filteredCollector = filteredCollector.WherePasses(elementFilter);
			return filteredCollector.ToElementIds();
		}

		/// <summary>
		/// True only when the element is a curtain wall panel or mullion and a different host
		/// element was found; host is then the family instance's host, replaced by the stacked wall
		/// owner when that host is part of a stacked wall.
		/// </summary>
		private static bool IsCurtainWallElement(Element element, out Element host)
		{
			const long curtainWallPanelsCategory = -2000170; // BuiltInCategory.OST_CurtainWallPanels
			const long curtainWallMullionsCategory = -2000171; // BuiltInCategory.OST_CurtainWallMullions

			long categoryValue = RevitMultiVersion.GetValue(element.Category.Id);
			if (categoryValue != curtainWallPanelsCategory && categoryValue != curtainWallMullionsCategory)
			{
				host = null;
				return false;
			}

			host = element;

			if (host is FamilyInstance familyInstance)
				host = familyInstance.Host ?? host;

			if (host is Wall wall)
				host = wall.Document.GetElement(wall.StackedWallOwnerId) ?? host;

			// Returns false when no different host was found, so the caller keeps the element's
			// own category override.
			return host != element;
		}
	}
}
