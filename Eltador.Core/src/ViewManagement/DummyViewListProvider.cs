/*
 * Reports no views at all: AllViews is a fixed empty array, and the host-specific name for a view
 * is always "View".
 */
using Eltador.Cad.Views;
using System.Collections.Generic;
using System.ComponentModel;

namespace Eltador.ViewManagement
{
    public class DummyViewListProvider : IViewListProvider
    {
        public string HostAppSpecificNameForView => "View";

        public IReadOnlyCollection<ICadView> AllViews { get; } = new ICadView[] { };

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
