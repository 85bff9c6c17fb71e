/*
 * Event data carrying the view that was selected, set once in the constructor.
 */
using System;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement
{
    public class ViewSelectedEventArgs : EventArgs
    {
        public ViewSelectedEventArgs(ICadView selectedView)
        {
            SelectedView = selectedView;
        }

        public ICadView SelectedView { get; }
    }
}
