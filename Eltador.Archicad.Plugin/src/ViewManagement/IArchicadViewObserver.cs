/*
 * Raises ViewEvent with ArchicadViewObserver.ViewEventArgs whenever Archicad view events are
 * observed.
 */
using System;

namespace Eltador.Archicad.Plugin.ViewManagement
{
    public interface IArchicadViewObserver
    {
        event EventHandler<ArchicadViewObserver.ViewEventArgs> ViewEvent;
    }
}
