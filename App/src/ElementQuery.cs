/*
 * Gathers, and counts, the ids of a document's element instances outside fixed lists of classes
 * and categories. One collector pass drops element types. Both filters are built inverted, so they
 * reject matches instead of keeping them. The surviving elements are then pruned of plain Element
 * and AnnotationSymbol objects before their ids are returned, and CountElements is the size of
 * that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace App
{
    public class ElementQuery
    {
        private static readonly ILogger2 _logSink = LoggerProvider.GetLogger<ElementQuery>();
        /// <summary>
        /// InternalOrigin is looked up by name and is null when the loaded API assembly lacks that
        /// type; the null is filtered out before the class filter is built.
        /// </summary>
        private static readonly Type[] _consideredClasses = new []
        {
            typeof(GraphicsStyle), typeof(FillPatternElement), typeof(LinePatternElement), 
            typeof(Material), typeof(CurveElement), typeof(PropertySetElement), typeof(AppearanceAssetElement),
            typeof(Dimension), 
            typeof(Family),  
            typeof(SketchPlane),             
            typeof(View), typeof(Viewport),
            typeof(IndependentTag),
            typeof(SketchBase),
            typeof(ReferencePoint),
            typeof(SunAndShadowSettings),            

            typeof(Element).Assembly.GetType("Autodesk.Revit.DB.InternalOrigin"),
        };

        private static readonly BuiltInCategory[] _consideredCategories = new[]
        {
            (BuiltInCategory)(-2008120), (BuiltInCategory)(-2008119)
        };

        public static int CountElements(Document document)
        {
            return CollectElementIds(document).Count;
        }

       public static ICollection<ElementId> CollectElementIds(Document document)
       {
           try
           {
               var elementCollector = new FilteredElementCollector(document);
               var elements = elementCollector
               .WhereElementIsNotElementType()

                   .WherePasses(new ElementMulticlassFilter(_consideredClasses.Where(t => t != null).ToList(), true))
                   .WherePasses(new ElementMulticategoryFilter(_consideredCategories, true))
                   .ToElements()
                   .ToList();

               // These are exact type checks, so subclasses of Element or AnnotationSymbol stay in
               // the result.
               elements.RemoveAll(element => element.GetType() == typeof(Element) || element.GetType() == typeof(AnnotationSymbol));
               return elements
               .Select(element => element.Id)
               .ToList();
           }
           
           catch (Exception exception)
           {
               // Failures are logged and then rethrown unchanged, so callers still see the
               // original exception.
               LogWriter.LogException(_logSink, exception, null, LogLevel.Error);
               throw;
           }
       }
    }
}
