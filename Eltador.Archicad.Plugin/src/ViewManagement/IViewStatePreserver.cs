/*
 * Opens a viewport preservation scope, which ends when the returned IDisposable is disposed.
 */
using System;

namespace Eltador.Archicad.Plugin.ViewManagement
{
    public interface IViewStatePreserver
    {
        IDisposable BeginViewportPreservationScope();
    }
}
