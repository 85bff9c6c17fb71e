/*
 * Publishes host project events to subscribers through ProjectEventTriggered.
 */
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin;

public interface IArchicadProjectObserver
{
    event EventHandler<ProjectEventArgs> ProjectEventTriggered;
}
