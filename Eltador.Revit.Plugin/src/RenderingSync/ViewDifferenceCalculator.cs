/*
 * Decides which elements must be refreshed when the synced 3D view changes from one view to
 * another, returning a RevitTransaction of deleted, added and modified element ids or one flagged
 * for full export. Calculate first checks that the two views can be diffed at all: a shared
 * document, matching rotated section boxes, and equal phase and phase filter. Elements visible in
 * only one view become deleted or added. Categories whose subcategory visibility differs mark
 * their visible elements as modified. A changed section box marks elements crossing either box as
 * modified.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.RenderingSync.Geometry;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class ViewDifferenceCalculator
    {
        private readonly ILogger _logger;

        public ViewDifferenceCalculator(ILogger logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// Diffing is possible only from an existing start view in the same document, with equal
        /// rotated section boxes and the same phase and phase filter; every other case falls back
        /// to full export.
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

            // The non-short-circuit | runs both calls, so both out boxes are definitely assigned.
            // If only one view has a rotated box, the other out value is null and the check fails.
            if (ViewUtils.HasRotatedSectionBox(startView, out var startBox) |
                ViewUtils.HasRotatedSectionBox(targetView, out var endBox))
            {
                    if (startBox == null || endBox == null || !startBox.IsAlmostEqualTo(endBox))
                    {
                        return false;
                    }
            }

            // GetIdParameterSafe throws ArgumentException, or its subclass ArgumentNullException,
            // when a phase parameter is missing or does not hold an id; that is treated as not
            // diffable.
            try
            {
                if (!ElementsHaveSameIdParameter(startView, targetView, BuiltInParameter.VIEW_PHASE_FILTER) ||
                    !ElementsHaveSameIdParameter(startView, targetView, BuiltInParameter.VIEW_PHASE))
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
        /// Returns true whenever either view lacks an active section box, even when both lack one.
        /// In that case MarkCutElementsAsModified still runs but skips views without a box. With
        /// two active boxes, only differing boxes need handling.
        /// </summary>
        private static bool NeedSectionBoxHandling(View3D startView, View3D targetView)
        {
            if (!startView.IsSectionBoxActive || !targetView.IsSectionBoxActive)
            {
                return true;
            }

            return !startView.GetSectionBox().IsAlmostEqualTo(targetView.GetSectionBox());
        }

        /// <summary>
        /// A null or otherwise non-diffable start view returns a transaction flagged for full
        /// export with no ids in it.
        /// </summary>
        public RevitTransaction Calculate(View3D startView, View3D targetView)
        {
            if (!CanHandleDiffUpdate(startView, targetView))
            {
                return new RevitTransaction { NeedsFullExport = true };
            }

            var diffElements = new RevitTransaction();

            // Marks elements visible in the view whose bounding box is not wholly inside the
            // section box. The inverted inside filter passes elements that cross the box or lie
            // outside it.
            void MarkCutElementsAsModified(View3D view)
            {
                if (view.IsSectionBoxActive)
                {
                    var sectionBox = view.GetSectionBox();
                    var transform = sectionBox.Transform;
                    var outline = sectionBox.GetTransformedOutline(transform);
                    this._logger.LogDebug($"View {view.Name} has SectionBox: ({outline.MinimumPoint}, {outline.MaximumPoint})");
                    var boxIsInsideFilter = new BoundingBoxIsInsideFilter(outline, true);
                    var cutCollector = new FilteredElementCollector(view.Document, view.Id)
                        .WhereElementIsNotElementType()
                        .WherePasses(boxIsInsideFilter);
                    diffElements.ModifiedElementIds.UnionWith(cutCollector.ToElementIds());
                }
            }
            // Deleted elements are those visible in the start view but not in the target. For
            // example, start {1,2,3} and target {2,3,4} give deleted {1}.
            var oldCollector = new FilteredElementCollector(targetView.Document, targetView.Id).WhereElementIsNotElementType();
            var deletedCollector = new FilteredElementCollector(startView.Document, startView.Id)
                .WhereElementIsNotElementType()
                .Excluding(oldCollector.ToElementIds());
            diffElements.DeletedElementIds.UnionWith(deletedCollector.ToElementIds());

            // Added elements are the reverse, {4} in that example. The two inverted category
            // filters leave out section box and camera elements.
            var newCollector = new FilteredElementCollector(startView.Document, startView.Id).WhereElementIsNotElementType();
            var addedCollector = new FilteredElementCollector(targetView.Document, targetView.Id)
                .WhereElementIsNotElementType()
                .Excluding(newCollector.ToElementIds())
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_SectionBox, true))
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Cameras, true));
            diffElements.AddedElementIds.UnionWith(addedCollector.ToElementIds());

            // Elements of categories whose subcategory visibility toggled are marked modified even
            // though they stayed visible in both views.
            var modifiedCategories = GetModifiedCategories(startView, targetView);
            if (modifiedCategories.Count > 0)
            {
                var categoryFilter = new ElementMulticategoryFilter(modifiedCategories);
                var modifiedViewSpecificCollector =
                    new FilteredElementCollector(targetView.Document, targetView.Id)
                        .WhereElementIsNotElementType()
                        .WherePasses(categoryFilter);
                diffElements.ModifiedElementIds.UnionWith(modifiedViewSpecificCollector.ToElementIds());
            }

            // Both views are processed, so elements cut by the old box and elements cut by the new
            // one are both refreshed.
            if (NeedSectionBoxHandling(startView, targetView))
            {
                MarkCutElementsAsModified(startView);
                MarkCutElementsAsModified(targetView);
            }

            return diffElements;
        }

        /// <summary>
        /// Returns ids of top-level categories that are checkable and visible in both views and
        /// have at least one checkable subcategory hidden in exactly one of them. A category hidden
        /// in either view is skipped.
        /// </summary>
        private static List<ElementId> GetModifiedCategories(View3D startView, View3D targetView)
        {
            var categories = new List<ElementId>();
            foreach (Category category in startView.Document.Settings.Categories)
            {
                if (!ShouldCheckCategory(category) || 
                    RevitMultiVersion.GetCategoryHidden(startView, category) || 
                    RevitMultiVersion.GetCategoryHidden(targetView, category)) 
                {
                    continue;
                }

                var shouldCategoryBeAdded = false;
                foreach (Category subCategory in category.SubCategories)
                {
                    if (!ShouldCheckCategory(subCategory) || 
                        (RevitMultiVersion.GetCategoryHidden(startView, subCategory)
                        == RevitMultiVersion.GetCategoryHidden(targetView, subCategory)))
                    {
                        continue;
                    }

                    shouldCategoryBeAdded = true;
                    break;
                }

                if (!shouldCategoryBeAdded) 
                {
                    continue;
                }
                categories.Add(category.Id);
            }

            return categories;

            // Excludes internal and invalid categories, and any category whose visibility cannot
            // be controlled in both views.
            bool ShouldCheckCategory(Category cat)
            {
                if (cat.CategoryType == CategoryType.Internal || cat.CategoryType == CategoryType.Invalid)
                {
                    return false;
                }

                return cat.get_AllowsVisibilityControl(startView) && cat.get_AllowsVisibilityControl(targetView);
            }
        }

        /// <summary>
        /// Static object Equals is used, so two null ids also compare equal.
        /// </summary>
        private static bool ElementsHaveSameIdParameter(Element first, Element second, BuiltInParameter parameter)
        {
            return Equals(GetIdParameterSafe(first, parameter), GetIdParameterSafe(second, parameter));
        }

        /// <summary>
        /// Throws rather than returning a default, so a missing or non-id parameter is
        /// distinguishable from a real id; CanHandleDiffUpdate turns that exception into full
        /// export.
        /// </summary>
        private static ElementId GetIdParameterSafe(Element element, BuiltInParameter parameterDescription)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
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

            return element.get_Parameter(parameterDescription).AsElementId();
        }
    }
}
