/*
 * Collects the ids of all non-type elements in a Revit document, leaving out a list of classes,
 * two categories and elements whose runtime class is exactly Element or AnnotationSymbol.
 * CountElements returns how many ids remain.
 */
using System.Linq;

namespace MaterialConversion
{
  public class ElementCollector
  {
    private readonly Logger Logger_;

    public ElementCollector(Logger logger)
    {
      this.Logger_ = logger;
    }

    /// <summary>
    /// Classes excluded from the result. The last entry is looked up by name and is null when the
    /// Revit assembly has no such type.
    /// </summary>
    static readonly System.Type[] includedFilterTypes = { typeof(Autodesk.Revit.DB.GraphicsStyle), typeof(Autodesk.Revit.DB.FillPatternElement), typeof(Autodesk.Revit.DB.LinePatternElement),
      typeof(Autodesk.Revit.DB.Material), typeof(Autodesk.Revit.DB.CurveElement), typeof(Autodesk.Revit.DB.PropertySetElement), typeof(Autodesk.Revit.DB.AppearanceAssetElement),
    typeof(Autodesk.Revit.DB.Dimension), typeof(Autodesk.Revit.DB.Family), typeof(Autodesk.Revit.DB.SketchPlane), typeof(Autodesk.Revit.DB.View), typeof(Autodesk.Revit.DB.Viewport),
    typeof(Autodesk.Revit.DB.IndependentTag), typeof(Autodesk.Revit.DB.SketchBase), typeof(Autodesk.Revit.DB.ReferencePoint), typeof(Autodesk.Revit.DB.SunAndShadowSettings),
      typeof(Autodesk.Revit.DB.Element).Assembly.GetType( "Autodesk.Revit.DB.Electrical.DomainConnectionEntry" ) };
    static readonly Autodesk.Revit.DB.BuiltInCategory[] includedCategories = { (Autodesk.Revit.DB.BuiltInCategory)(-2008120), (Autodesk.Revit.DB.BuiltInCategory)(-2008119) };

    /// <summary>
    /// Runs the full collection each time, so it costs as much as GetElementIds.
    /// </summary>
    public int CountElements(Autodesk.Revit.DB.Document document)
    {
      return GetElementIds( document ).Count;
    }

    public System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> GetElementIds( Autodesk.Revit.DB.Document document )
    {
      try
      {
        // Both true arguments invert the filters, so matching classes and categories are dropped.
        // Null class entries are removed first.
        var elements = new Autodesk.Revit.DB.FilteredElementCollector( document ).WhereElementIsNotElementType( )
          .WherePasses( new Autodesk.Revit.DB.ElementMulticlassFilter( includedFilterTypes.Where( type => type != null ).ToList( ), true ) )
          .WherePasses( new Autodesk.Revit.DB.ElementMulticategoryFilter( includedCategories, true ) ).ToElements( ).ToList( );

        elements.RemoveAll( ( element ) =>
        {
          var type = element.GetType( );
          // This compares exact runtime types, so subclasses of Element or AnnotationSymbol stay
          // in the result.
          return type == typeof(Autodesk.Revit.DB.Element)  || type == typeof( Autodesk.Revit.DB.AnnotationSymbol ) ;
        } );

        return elements.Select( element => element.Id ).ToList( );
      }
      catch ( System.Exception e )
      {
        Log2.Error( this.Logger_, e );
        // Failures are logged and then rethrown with the original stack trace.
        throw;
      }
    }
  }

}
