/*
 * Removes ids from a transaction's added and modified sets when the element is not relevant to
 * export for the given 3D view. Deleted ids are not filtered.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Revit
{
    public class RevitTransactionSanitizer
    {
        public void Sanitize(RevitTransaction transaction, View3D view)
        {
            Document document = view.Document;
            ElementId viewId = view.Id;
            RemoveIgnoredElements(transaction.AddedElementIds);
            RemoveIgnoredElements(transaction.ModifiedElementIds);
            void RemoveIgnoredElements(HashSet<ElementId> set)
            {
                set.RemoveWhere((ElementId id) => IsIgnoredElement(id, viewId, document));
            }
        }

        /// <summary>
        /// Ignores missing elements and view-specific elements owned by another view. Elements
        /// without a category are kept only in family documents. Analytical, annotation and
        /// internal categories are ignored, and so are the model categories named below. Everything
        /// else is kept.
        /// </summary>
        private bool IsIgnoredElement(ElementId id, ElementId viewId, Document document)
        {
            Element element = document.GetElement(id);
            if (element == null)
            {
                return true;
            }
            if (element.ViewSpecific && element.OwnerViewId != viewId)
            {
                return true;
            }
            if (element.Category == null)
            {
                if (document.IsFamilyDocument)
                {
                    return false;
                }
                return true;
            }
            CategoryType categoryType = element.Category.CategoryType;
            if (categoryType == CategoryType.AnalyticalModel || categoryType == CategoryType.Annotation || categoryType == CategoryType.Internal)
            {
                return true;
            }
            if (categoryType == CategoryType.Model)
            {
                // Category names are compared as exact English strings.
                switch (element.Category.Name)
                {
                    case "Lines":
                    case "Cameras":
                    case "Detail Items":
                    case "<Sketch>":
                        return true;
                }
            }
            return false;
        }
    }
}
