/*
 * Family descriptor that also carries the Revit element id of the chosen family type.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Family = Eltador.Cad.Assets.Family;

namespace Eltador.Revit.Plugin.EltadorAssets
{
    public class RevitFamily : Family
    {
        public ElementId FamilyId { get; set; }
    }
}
