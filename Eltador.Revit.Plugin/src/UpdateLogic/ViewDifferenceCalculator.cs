using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.ExtensionMethods;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin.UpdateLogic;
/// <summary>
/// Works out which elements were added, deleted or modified when the rendered view switches from
/// one 3D view to another, or asks for a full export when the two views cannot be compared.
/// </summary>
public class ViewDifferenceCalculator
{
	private readonly ILogger _logger;

	public ViewDifferenceCalculator(ILogger logger)
	{
		_logger = logger;
	}

	/// <summary>
	/// A diff is only possible between two views of the same document whose rotated section boxes,
	/// if any, match and whose two id parameters agree.
	/// </summary>
	private static bool CanHandleDiffUpdate(View3D startView, View3D targetView)
	{
		if (startView == null)
		{
			return false;
		}

		if (!startView.Document.Equals(targetView.Document))
		{
			return false;
		}
		// The non-short-circuit | is needed so both out variables are assigned before the null
		// checks below.
		if (startView.HasRotatedSectionBox(out var sectionBox) | targetView.HasRotatedSectionBox(out var sectionBox2))
		{
			if (sectionBox == null || sectionBox2 == null || !sectionBox.IsAlmostEqualTo(sectionBox2))
			{
				return false;
			}
		}

		try
		{
			// Either parameter being missing or not id-typed throws ArgumentException, which is
			// treated as "cannot diff" rather than an error.
			if (!ElementsHaveSameIdParameter(startView, targetView, (BuiltInParameter)(-1012103L)) || !ElementsHaveSameIdParameter(startView, targetView, (BuiltInParameter)(-1012102L)))
			{
				return false;
			}
		}
		catch (ArgumentException)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns false only when both views have an active section box and the boxes are almost
	/// equal; any other combination needs cut elements re-sent.
	/// </summary>
	private static bool NeedSectionBoxHandling(View3D startView, View3D targetView)
	{
		if (startView.IsSectionBoxActive && targetView.IsSectionBoxActive && startView.GetSectionBox().IsAlmostEqualTo(targetView.GetSectionBox()))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The result always has either NeedsFullExport set or the three id sets filled.
	/// </summary>
	public RevitTransaction Calculate(View3D startView, View3D targetView)
	{
		if (!CanHandleDiffUpdate(startView, targetView))
		{
			return new RevitTransaction
			{
				NeedsFullExport = true
			};
		}
		var diffElements = new RevitTransaction();


		// Elements not fully inside the section box are the ones the box cuts, so they are marked
		// modified in case their clipped geometry changed.
		void MarkCutElementsAsModified(View3D view)
		{
			if (view.IsSectionBoxActive)
			{
				BoundingBoxXYZ sectionBox = view.GetSectionBox();
				Outline outline = sectionBox.GetTransformedOutline(sectionBox.Transform);
				_logger.LogDebug("View " + view.Name + " has SectionBox: (" + ((object)outline.MinimumPoint)?.ToString() + ", " + ((object)outline.MaximumPoint)?.ToString() + ")");
				var filter = new BoundingBoxIsInsideFilter(outline, inverted: true);
				var source = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().WherePasses(filter);
				diffElements.ModifiedElementIds.UnionWith(source.ToElementIds());
			}
		}
		var collector = new FilteredElementCollector(targetView.Document, targetView.Id).WhereElementIsNotElementType();
		// Deleted means visible in the start view but not in the target view.
		var collector2 = new FilteredElementCollector(startView.Document, startView.Id).WhereElementIsNotElementType().Excluding(collector.ToElementIds());
		diffElements.DeletedElementIds.UnionWith(collector2.ToElementIds());
		var collector3 = new FilteredElementCollector(startView.Document, startView.Id).WhereElementIsNotElementType();
		// Added means visible in the target view but not the start view, leaving out two
		// categories.
		var collector4 = unchecked(new FilteredElementCollector(targetView.Document, targetView.Id).WhereElementIsNotElementType().Excluding(collector3.ToElementIds()).WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000301L), inverted: true))
			.WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000500L), inverted: true)));
		diffElements.AddedElementIds.UnionWith(collector4.ToElementIds());
		// Elements of categories whose subcategory visibility differs between the views are
		// re-sent as modified.
		var modifiedCategories = GetModifiedCategories(startView, targetView);
		if (modifiedCategories.Count > 0)
		{
			var filter2 = new ElementMulticategoryFilter(modifiedCategories);
			var collector5 = new FilteredElementCollector(targetView.Document, targetView.Id).WhereElementIsNotElementType().WherePasses(filter2);
			diffElements.ModifiedElementIds.UnionWith(collector5.ToElementIds());
		}
		if (NeedSectionBoxHandling(startView, targetView))
		{
			// Both views are handled so elements cut by either the old or the new box are
			// included.
			MarkCutElementsAsModified(startView);
			MarkCutElementsAsModified(targetView);
		}
		return diffElements;
	}

	/// <summary>
	/// A category is listed at most once, because the inner loop stops at the first differing
	/// subcategory.
	/// </summary>
	private static List<ElementId> GetModifiedCategories(View3D startView, View3D targetView)
	{
		var filteredCategories = new List<ElementId>();
		// Note: Most of the categories are not relevant for handling visibility changes
		// However, to be prepared for possible issues we iterate over every category
		foreach (Category cat in startView.Document.Settings.Categories)
		{
			if (!CategoryMeetsCriteria(cat))
			{
				continue;
			}

			// Skip categories which are not visible in one of those views, because we are not interested in them in this case
			if (RevitMultiVersion.GetCategoryHidden(startView, cat) || RevitMultiVersion.GetCategoryHidden(targetView, cat))
			{
				continue;
			}

			// Search in SubCategories for differences
			foreach (Category subCat in cat.SubCategories)
			{
				if (CategoryMeetsCriteria(subCat) && RevitMultiVersion.GetCategoryHidden(startView, subCat) != RevitMultiVersion.GetCategoryHidden(targetView, subCat))
				{
					filteredCategories.Add(cat.Id);
					break;
				}
			}
		}

		bool CategoryMeetsCriteria(Category category)
		{
			// Skip invalid and internal categories
			if (category.CategoryType == CategoryType.Internal || category.CategoryType == CategoryType.Invalid)
			{
				return false;
			}

			// Skip categories whose visibility cannot be controlled in one of those views
			if (!category.get_AllowsVisibilityControl((Autodesk.Revit.DB.View)startView) || !category.get_AllowsVisibilityControl((Autodesk.Revit.DB.View)targetView))
			{
				return false;
			}

			return true;
		}

		return filteredCategories;
	}

	private static bool ElementsHaveSameIdParameter(Element first, Element second, BuiltInParameter parameter)
	{
		var id1 = GetIdParameterSafe(first, parameter);
		var id2 = GetIdParameterSafe(second, parameter);

		return object.Equals(id1, id2);
	}

	/// <summary>
	/// Throws ArgumentNullException for a null element and ArgumentException when the parameter is
	/// missing or does not store an ElementId.
	/// </summary>
	private static ElementId GetIdParameterSafe(Element element, BuiltInParameter parameterDescription)
	{
		if (element == null)
		{
			throw new ArgumentNullException("element");
		}
		var parameter = element.get_Parameter(parameterDescription);
		if (parameter == null)
		{
			throw new ArgumentException();
		}
		if (parameter.StorageType != StorageType.ElementId)
		{
			throw new ArgumentException();
		}
		return parameter.AsElementId();
	}
}
