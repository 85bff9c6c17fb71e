/*
 * Event data with one flag, fixed at construction, telling handlers whether an area is now
 * selected.
 */
using System;

namespace Eltador.RendererAssetLibrary
{
    public class SelectedAreaStateChangedEventArgs : EventArgs
    {
        public bool AreaIsSelected { get; }

        public SelectedAreaStateChangedEventArgs(bool areaIsSelected)
        {
            AreaIsSelected = areaIsSelected;
        }
    }
}
