/*
 * Abstract base for selection event arguments, holding the status change shared by entity and
 * annotation selection arguments.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public abstract class SelectionEventArgs : EventArgs
    {
        public SelectionStatusChange StatusChange { get; }

        protected SelectionEventArgs(SelectionStatusChange statusChange)
        {
            StatusChange = statusChange;
        }
    }
}
