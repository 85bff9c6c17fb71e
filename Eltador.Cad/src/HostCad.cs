/*
 * Lists five host CAD applications numbered 0 to 4, defaulting to the first.
 */
namespace Eltador.Cad;

public enum HostCad
{
    Archicad,
    Revit,
    Rhino,
    Sketchup,
    Sollavex,
}
