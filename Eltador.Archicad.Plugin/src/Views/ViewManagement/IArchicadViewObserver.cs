/*
 * Publishes host view events through ViewEvent, using the event args type nested in
 * ArchicadViewObserver.
 */
namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public interface IArchicadViewObserver
{
    event EventHandler<ArchicadViewObserver.ViewEventArgs> ViewEvent;
}
