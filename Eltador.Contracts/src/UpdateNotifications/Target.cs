/*
 * Lists update notification targets. Revit comes first and is the zero, default value.
 */
namespace Eltador.UpdateNotifications {
	public enum Target { Revit, Sketchup, Rhino, Archicad, Sollavex, Website}
}
