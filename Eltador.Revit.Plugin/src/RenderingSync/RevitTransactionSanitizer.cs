using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Eltador.Revit.Plugin.RenderingSync
{
	/// <summary>
	/// Removes ids that should not be drawn in the target view from the added and modified sets;
	/// deleted ids are left unchanged.
	/// </summary>
	public class RevitTransactionSanitizer
	{
		public void Sanitize(RevitTransaction transaction, View3D view)
		{
            var viewId = view.Id;
			var document = view.Document;
            void Sanitize(HashSet<ElementId> set)
            {
                set.RemoveWhere(id => IsIgnoredElement(id, viewId, document));
            }

			Sanitize(transaction.AddedElementIds);
			Sanitize(transaction.ModifiedElementIds);
		}

		private bool IsIgnoredElement(ElementId id, ElementId viewId, Document document)
		{
			var element = document.GetElement(id);
			if (element is null)
			{
				// Ids that no longer resolve, for example elements created and deleted in one
				// transaction, have nothing to draw.
				return true;
			}

            // View-specific elements belong to a single view, so they are drawn only when that
            // view is the target.
            if (element.ViewSpecific && element.OwnerViewId != viewId)
            {
                return true;
            }

			var category = element.Category;
			if (category is null)
			{
				// In a family document, elements without a category, such as family geometry, are
				// still drawn.
				if (document.IsFamilyDocument)
				{
					return false;
				}
				return true;
			}

			switch (category.CategoryType)
			{
				case CategoryType.Internal:
					// special instances that are not used for visualization
				case CategoryType.AnalyticalModel:
				case CategoryType.Annotation:
					return true;
				case CategoryType.Model:
					// we are explicitly not using the cad categories here
					// as they also contain sketch lines of wall host edits and such
					// Category names follow the Revit UI language, so the built-in category ids are
					// compared as raw numbers.
					switch (RevitMultiVersion.GetValue(category.Id))
					{
						// contained in the cad category
						// these category types are all currently related to crop box or camera sketching mode
						case -2000051: // BuiltInCategory.OST_Lines ("Lines"), also contains lines used in colored fills
						// the others are hardcoded in Revit
						case -2000500: // BuiltInCategory.OST_Cameras ("Cameras"), camera sketching
						case -2002000: // BuiltInCategory.OST_DetailComponents ("Detail Items"), crop boxes
                        case -2000045: // BuiltInCategory.OST_SketchLines ("<Sketch>"), actual Sketch Mode Revit category
							return true;
						default:
							return false;
					}
				default:
					return false;
			}
		}
	}
}
