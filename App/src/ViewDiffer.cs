/*
 * Computes which non-type elements a new 3D view adds, drops or changes relative to an old one.
 * ComputeViewDelta first uses ValidateView to check that both views share a document and have
 * matching section boxes; if not, it returns a tracker flagged for full export. Otherwise it fills
 * the tracker's deleted and added sets from the set difference of the two views' element
 * collectors. It then marks as modified every element of a category whose subcategory visibility
 * differs between the views. When the section boxes are not both active and equivalent, it also
 * marks elements lying outside each active section box.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace App
{
    internal class ViewDiffer
    {
        /// <summary>
        /// Shared logger that receives the section box outline messages.
        /// </summary>
        public static ILogger2 Log = LoggerProvider.GetLogger<ViewDiffer>();

        /// <summary>
        /// A false result makes ComputeViewDelta return a full-export tracker; it happens for a
        /// null old view, differing documents, or section boxes that do not match.
        /// </summary>
        private static bool ValidateView(View3D viewOld, View3D viewNew)
        {
            if (viewOld == null)
            {
                return false;
            }

            if (!viewOld.Document.Equals(viewNew.Document))
            {
                return false;
            }

            BoundingBoxXYZ oldSectionBox;
            BoundingBoxXYZ newSectionBox;
            // The single | evaluates both calls so both out variables are assigned; if either view
            // reports a section box, both boxes must be non-null and equivalent, otherwise the
            // views cannot be compared.
            if (ViewHelpers.TryGetSectionBox(viewOld, out oldSectionBox) | ViewHelpers.TryGetSectionBox(viewNew, out newSectionBox))
            {
                if (oldSectionBox == null || newSectionBox == null || !BoundingBoxExtensions.AreEquivalent(oldSectionBox, newSectionBox))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false only when both section boxes are active and equivalent; in every other
        /// case the caller rescans the elements outside the boxes.
        /// </summary>
        private static bool ValidateSectionBox(View3D oldView, View3D newView)
        {
            if (oldView.IsSectionBoxActive && newView.IsSectionBoxActive)
            {
                if (BoundingBoxExtensions.AreEquivalent(oldView.GetSectionBox(), newView.GetSectionBox()))
                {
                    return false;
                }
            }

            return true;
        }

        public static ElementChangeTracker ComputeViewDelta(View3D oldView, View3D newView)
        {
            if (!ValidateView(oldView, newView))
            {
                return new ElementChangeTracker { NeedsFullExport = true };
            }

            ElementChangeTracker result = new ElementChangeTracker();
            FilteredElementCollector newViewCollector = new FilteredElementCollector(newView.Document, newView.Id).WhereElementIsNotElementType();
            // Deleted elements are those collected in the old view minus the ids collected in the
            // new view.
            FilteredElementCollector oldViewCollector = new FilteredElementCollector(oldView.Document, oldView.Id).WhereElementIsNotElementType().Excluding(newViewCollector.ToElementIds());
            result.DeletedElementIds.UnionWith(oldViewCollector.ToElementIds());

            FilteredElementCollector previousViewCollector = new FilteredElementCollector(oldView.Document, oldView.Id).WhereElementIsNotElementType();
            // Added elements are the reverse difference; the two inverted category filters leave
            // out section box and camera elements.
            FilteredElementCollector addedViewCollector = new FilteredElementCollector(newView.Document, newView.Id).WhereElementIsNotElementType().Excluding(previousViewCollector.ToElementIds()).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_SectionBox, true)).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Cameras, true));
            result.AddedElementIds.UnionWith(addedViewCollector.ToElementIds());

            // If no category has a subcategory visibility change, the list is empty. The Revit
            // filter rejects an empty list, so the collection is skipped in that case.
            List<ElementId> modifiedCategoryIds = GetCategoriesWithVisibilityChanges(oldView, newView);
            if (modifiedCategoryIds.Count > 0)
            {
                ElementMulticategoryFilter modifiedCategoryFilter = new ElementMulticategoryFilter(modifiedCategoryIds);
                FilteredElementCollector modifiedViewCollector = new FilteredElementCollector(newView.Document, newView.Id).WhereElementIsNotElementType().WherePasses(modifiedCategoryFilter);
                result.ModifiedElementIds.UnionWith(modifiedViewCollector.ToElementIds());
            }

            // Both views are scanned so that elements outside either box are marked modified.
            if (ValidateSectionBox(oldView, newView))
            {
                AccumulateElementsOutsideSectionBox(oldView, ref result);
                AccumulateElementsOutsideSectionBox(newView, ref result);
            }

            return result;
        }


        /// <summary>
        /// Example: if Walls is visible in both views and one of its subcategories is hidden only
        /// in the new view, the Walls id is added once and the loop moves on to the next category.
        /// </summary>
        private static List<ElementId> GetCategoriesWithVisibilityChanges(View3D view3D, View3D viewLocal)
        {
            List<ElementId> categoryIds = new List<ElementId>();
            CategoryVisibility visibility = ViewRegistry.Views;

            foreach (Category category in view3D.Document.Settings.Categories)
            {
                if (!IsValidCategory(category, view3D, viewLocal))
                {
                    continue;
                }

                // A parent category hidden in either view is skipped, so changes to its
                // subcategories are not reported.
                if (!visibility.IsCategoryVisible(view3D, category) || !visibility.IsCategoryVisible(viewLocal, category))
                {
                    continue;
                }

                foreach (Category subCategory in category.SubCategories)
                {
                    if (!IsValidCategory(subCategory, view3D, viewLocal))
                    {
                        continue;
                    }

                    bool subvisibilityOld = visibility.IsCategoryVisible(view3D, subCategory);
                    bool subvisibilityNew = visibility.IsCategoryVisible(viewLocal, subCategory);
                    if (subvisibilityOld != subvisibilityNew)
                    {
                        categoryIds.Add(category.Id);
                        break;
                    }
                }
            }

            return categoryIds;
        }

        /// <summary>
        /// Elements of the view that are not inside its active section box outline (the filter is
        /// inverted) are merged into the modified set; a view without an active box adds nothing.
        /// </summary>
        private static void AccumulateElementsOutsideSectionBox(View3D vi, ref ElementChangeTracker comparisonDataFile)
        {
            if (vi.IsSectionBoxActive)
            {
                BoundingBoxXYZ sectionBox = vi.GetSectionBox();
                Outline box = BoundingBoxExtensions.GetOutline(sectionBox, sectionBox.Transform);
                // Logs the view name and the outline's minimum and maximum points.
                LogWriter.Write(Log, string.Format(EmbeddedStrings.GetString(5475), vi.Name) + box.MinimumPoint + EmbeddedStrings.GetString(5528) + box.MaximumPoint + EmbeddedStrings.GetString(5533));
                ElementFilter outlineFilter = new BoundingBoxIsInsideFilter(box, true);
                FilteredElementCollector elementCollector = new FilteredElementCollector(vi.Document, vi.Id).WhereElementIsNotElementType().WherePasses(outlineFilter);
                comparisonDataFile.ModifiedElementIds.UnionWith(elementCollector.ToElementIds());
            }
        }

        /// <summary>
        /// Rejects analytical model and invalid category types, and categories whose visibility
        /// cannot be controlled in either view.
        /// </summary>
        private static bool IsValidCategory(Category category, View3D oldView, View3D newView)
        {
            if (category.CategoryType == CategoryType.AnalyticalModel || category.CategoryType == CategoryType.Invalid)
            {
                return false;
            }
            if (!category.get_AllowsVisibilityControl(oldView) || !category.get_AllowsVisibilityControl(newView))
            {
                return false;
            }

            return true;
        }
    }
}
