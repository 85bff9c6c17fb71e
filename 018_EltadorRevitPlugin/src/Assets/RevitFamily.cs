using Autodesk.Revit.DB;
using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.Assets;

/// <summary>
/// A Family that carries the Revit ElementId of the family symbol it represents.
/// </summary>
public class RevitFamily : Family
{
    public ElementId FamilyId { get; set; }
}
