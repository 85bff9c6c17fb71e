/*
 * Compares an old and a new 3D view and reports which elements must be exported again.
 * CompareViews first checks that both views share a document, the same axis-aligned section box
 * and two element-id view parameters; if any check fails it returns a change set flagged for a
 * full export. Otherwise it fills one ElementChangeSet, carried in a ComparisonState, with
 * elements removed from or added to the view, elements in categories whose subcategory visibility
 * differs, and, when the section box may have moved, elements not wholly inside either view's box.
 */
namespace MaterialConversion
{
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

    public class ViewComparer
    {
        /// <summary>
        /// Used only for the debug message in AddSectionBoxElements.
        /// </summary>
        private readonly Logger _logger;



        public ViewComparer(Logger logger)
        {
            _logger = logger;
        }


        

        static bool HaveSameViewSettings(View3D a, View3D b)
        {
            // Only a is checked here; b is dereferenced on the next line.
            if (a is null) return false;

            // Check project etc
            if (!a.Document.Equals(b.Document)) return false;

            #region ensure section boxes are the same
            BoundingBoxXYZ aCropBox, bCropBox;
            // The non-short-circuit | makes both calls run, so both out boxes are assigned. If
            // either view yields a box, both must yield one and the two must be equal; if neither
            // does, the check is skipped.
            if ((ViewSectionTools.TryGetAxisAlignedSectionBox(a, out aCropBox) | ViewSectionTools.TryGetAxisAlignedSectionBox(b, out bCropBox)))
            {
                if (aCropBox == null || bCropBox == null ||
                    !GeometryUtils.AreEqual(aCropBox, bCropBox))
                {
                    return false;
                }
            }
            #endregion

            #region ensure element id view parameters are the same
            try
            {
                // The two parameters are named only by their numeric BuiltInParameter values; both
                // must hold the same ElementId in each view.
                if (!HaveSameElementIdParameter(a, b, (BuiltInParameter)(-1012103))
                    || !HaveSameElementIdParameter(a, b, (BuiltInParameter)(-1012102)))
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                // GetElementIdParamValue throws when a parameter is missing or not stored as an
                // ElementId. ArgumentNullException derives from ArgumentException, so a null
                // element also ends up here, and the views count as different.
                return false;
            }
            #endregion

            return true;
        }      

        static bool SectionBoxMayHaveChanged(Autodesk.Revit.DB.View3D src, Autodesk.Revit.DB.View3D dest)
        {
            // Returns false only when both views have an active section box and the boxes are
            // equal. Any other case returns true, including when neither box is active.
            if (src.IsSectionBoxActive)
                if (dest.IsSectionBoxActive)
                    if (GeometryUtils.AreEqual(src.GetSectionBox(), dest.GetSectionBox()))
                        return false;

            return true;
        }

        public ElementChangeSet CompareViews(View3D oldView, View3D newView)
        {
            // The fields are assigned one at a time. Changes must be set before state is passed by
            // ref at the section-box step.
            ComparisonState state;
            state.Owner = this;

            if (!HaveSameViewSettings(oldView, newView))
            {
                return new ElementChangeSet
                {
                    NeedsFullExport = true
                };
            }

            state.Changes = new ElementChangeSet();

            #region Check Element changes
            // View element changes
            // Elements in oldView but not newView
            var oldElements = new FilteredElementCollector(newView.Document, newView.Id).WhereElementIsNotElementType();
            // Ids collected in the old view minus the ids collected in the new view, so these are
            // elements no longer shown.
            var deletedElements = new FilteredElementCollector(oldView.Document, oldView.Id)
                .WhereElementIsNotElementType()
                .Excluding(oldElements.ToElementIds());
            state.Changes.DeletedElementIds.UnionWith(deletedElements.ToElementIds());

            //Elements in newView but not oldView
            var oldForegroundElements = new FilteredElementCollector(oldView.Document, oldView.Id)
                .WhereElementIsNotElementType();
            // Ids in the new view that the old view lacked. The two category filters are inverted,
            // so viewer and camera elements are left out.
            var addedElements = new FilteredElementCollector(newView.Document, newView.Id)
                .WhereElementIsNotElementType()
                .Excluding(oldForegroundElements.ToElementIds())
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Viewers, true))
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Cameras, true));
            state.Changes.AddedElementIds.UnionWith(addedElements.ToElementIds());
            #endregion

            #region Check element visibility changes
            //Check visibility override changes
            var differentlyVisibleElements = new ElementMulticategoryFilter(FindDifferentlyVisibleElementCategories(oldView, newView));
            // Every non-type element of an affected category in the new view is marked modified,
            // not only the elements whose visibility actually changed.
            var differentElements = new FilteredElementCollector(newView.Document, newView.Id)
                .WhereElementIsNotElementType()
                .WherePasses(differentlyVisibleElements);
            state.Changes.ModifiedElementIds.UnionWith(differentElements.ToElementIds());
            #endregion

            #region Check section box changes
            // Both boxes are scanned because an element may lie outside either the old box or the
            // new one.
            if (SectionBoxMayHaveChanged(oldView, newView))
            {
                // Check elements outside old section box
                AddSectionBoxElements(oldView, ref state);

                // Check elements outside new section box
                AddSectionBoxElements(newView, ref state);
            }

            return state.Changes;
            #endregion
        }

        /// <summary>
        /// Bundles the two views for ValidateCategory, which reads them from FirstView and
        /// SecondView.
        /// </summary>
        private struct ViewPair
        {
            public View3D FirstView;
            public View3D SecondView;
        }

        /// <summary>
        /// Passed by ref so AddSectionBoxElements works on the caller's struct rather than a copy.
        /// </summary>
        private struct ComparisonState
        {
            public ViewComparer Owner;
            public ElementChangeSet Changes;
        }

        private static IList<ElementId> FindDifferentlyVisibleElementCategories(Autodesk.Revit.DB.View3D oldView, Autodesk.Revit.DB.View3D newView)
        {
            var args = new ViewPair
            {
                FirstView = oldView,
                SecondView = newView
            };

            var differedElements = new List<ElementId>();
            IViewSet visibleCategories = GeometryHelpers.Views;
            // Subcategories are compared only when the parent category's flag is true in both
            // views. Categories whose own flag differs between the views are not added here.
            foreach (Category category in oldView.Document.Settings.Categories)
            {
                if (!ValidateCategory(category, ref args))
                {
                    continue;
                }

                // Check the visibility of the category
                var oldView_IsVisible = visibleCategories.TryGetCategory(args.FirstView, category);
                var newView_IsVisible = visibleCategories.TryGetCategory(args.SecondView, category);

                if (oldView_IsVisible && newView_IsVisible)
                {
                    // Only regenerate if the category was visible in both views
                    foreach (Category transparentSubCategory in category.SubCategories)
                    {
                        if (!ValidateCategory(transparentSubCategory, ref args))
                        {
                            continue;
                        }

                        var subCategory_OldView = visibleCategories.TryGetCategory(args.FirstView, transparentSubCategory);
                        var subCategory_NewView = visibleCategories.TryGetCategory(args.SecondView, transparentSubCategory);

                        if (subCategory_OldView != subCategory_NewView)
                        {
                            // The first differing subcategory records its parent and breaks the
                            // loop, so each category id is added at most once.
                            differedElements.Add(category.Id);
                            break;
                        }
                    }
                }
            }

            return differedElements;
        }

        private static bool HaveSameElementIdParameter(Element a, Element b, BuiltInParameter builtInParameter)
        {
            // Object.Equals treats two nulls as equal and otherwise uses the ElementId's own
            // Equals.
            return Object.Equals(GetElementIdParamValue(a, builtInParameter), GetElementIdParamValue(b, builtInParameter));
        }

        private static ElementId GetElementIdParamValue(Element element, BuiltInParameter builtInParameter)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            Parameter param = element.get_Parameter(builtInParameter);
            if (param == null) throw new ArgumentException();
            if (param.StorageType != StorageType.ElementId) throw new ArgumentException();
            return param.AsElementId();
        }

        private void AddSectionBoxElements(Autodesk.Revit.DB.View3D view, ref ComparisonState state)
        {
            if (view.IsSectionBoxActive)
            {
                var sectionBox = view.GetSectionBox();
                // The outline is built from the box and its transform, so it is in the same
                // coordinates as the model elements.
                var transformedSectionBoxBounds = GeometryUtils.ToOutline(sectionBox, sectionBox.Transform);

                Log2.Debug(_logger, $"{nameof(ViewComparer)}.{nameof(AddSectionBoxElements)}: {view.Name}, {transformedSectionBoxBounds.MinimumPoint}, {transformedSectionBoxBounds.MaximumPoint}");

                // With inverted set to true, the filter keeps elements whose bounding box is not
                // entirely inside the outline, that is, elements outside the box or crossing its
                // edge.
                var outsideSectionBoxFilter = new BoundingBoxIsInsideFilter(transformedSectionBoxBounds, true);
                var outsideElements = new FilteredElementCollector(view.Document, view.Id)
                    .WhereElementIsNotElementType()
                    .WherePasses(outsideSectionBoxFilter);
                state.Changes.ModifiedElementIds.UnionWith(outsideElements.ToElementIds());
            }
        }

        private static bool ValidateCategory(Category category, ref ViewPair args)
        {
            // Internal and invalid categories are skipped, along with any category that cannot
            // have visibility controlled in either view. This keeps categories that cannot carry a
            // per-view setting out of the comparison.
            if (category.CategoryType == CategoryType.Internal
                || category.CategoryType == CategoryType.Invalid)
            {
                return false;
            }

            if (!category.get_AllowsVisibilityControl(args.FirstView) || !category.get_AllowsVisibilityControl(args.SecondView))
            {
                return false;
            }

            return true;
        }
    }
}
