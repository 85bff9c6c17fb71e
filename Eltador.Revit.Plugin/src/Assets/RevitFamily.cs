/*
 * Adds the Revit element id of a family to the shared family record.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Family = Eltador.Cad.Assets.Family;

namespace Eltador.Revit.Plugin.Assets;

public record RevitFamily : Family
{
    public ElementId FamilyId { get; set; }
}
