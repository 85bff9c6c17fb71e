/*
 * Collects the ids of non-type elements in a document that could show up in a view. Listed classes
 * and categories are excluded first, then plain Element and AnnotationSymbol instances, and the
 * counting method returns the size of the resulting list.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class DocumentElementCounter
	{
		/// <summary>
		/// These are classes treated as never visible. The last entry is looked up by name and is
		/// null if the Revit assembly lacks that type, which is why nulls are filtered out before
		/// the filter is built.
		/// </summary>
		private static readonly Type[] InvisibleTypes =
		{
			typeof(GraphicsStyle),
			typeof(FillPatternElement),
			typeof(LinePatternElement),
			typeof(Material),
			typeof(CurveElement),
			typeof(PropertySetElement),
			typeof(AppearanceAssetElement),
			typeof(Dimension),
			typeof(Family),
			typeof(SketchPlane),
			typeof(View),
			typeof(Viewport),
			typeof(IndependentTag),
			typeof(SketchBase),
			typeof(ReferencePoint),
			typeof(SunAndShadowSettings),
			typeof(Element).Assembly.GetType("Autodesk.Revit.DB.ParameterElement"),
		};

		private static readonly BuiltInCategory[] InvisibleCategories =
		{
			BuiltInCategory.OST_AnalysisDisplayStyle,
			BuiltInCategory.OST_AnalysisResults,
		};

		private readonly ILogger _logger;

		public DocumentElementCounter(ILogger logger)
		{
			_logger = logger;
		}


		public int CountPossiblyVisibleElementsInDocument(Document document)
		{
			return GetPossiblyVisibleElementsInDocument(document).Count;
		}

		public ICollection<ElementId> GetPossiblyVisibleElementsInDocument(
			Document document)
		{
			try
			{
				// Both filters are built with inverted set to true, so they keep the elements that
				// are not of these classes or categories.
				var elements = new FilteredElementCollector(document)
					.WhereElementIsNotElementType()
					.WherePasses(new ElementMulticlassFilter(InvisibleTypes.Where(x => x != null).ToList(),
						true))
					.WherePasses(new ElementMulticategoryFilter(InvisibleCategories,
						true))
					.ToElements().ToList();
				// Elements that are "subclasses" of `Element` may be an `Element`
				// itself or instances of `AnnotationSymbol`:
				// Both are invisible and should not be counted; the checks through `Element.GetType() == ...` is needed.
				elements.RemoveAll(x =>
				                   {
					                   var type = x.GetType();
					                   if (type == typeof(Element) ||
					                       type == typeof(AnnotationSymbol))
						                   return true;
					                   return false;
				                   });
				return elements.Select(x => x.Id).ToList();
			}
			catch (Exception e)
			{
				// The exception is logged and rethrown, so callers still see the failure.
				_logger.LogException(e);
				throw;
			}
		}
	}
}
