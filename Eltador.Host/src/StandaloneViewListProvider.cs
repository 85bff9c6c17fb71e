using System.Collections.Generic;
using System.ComponentModel;
using Eltador.Cad.Views;
using Eltador.ViewManagement;

namespace Eltador.Host
{
    /// <summary>
    /// No CAD views to list: AllViews is always empty and PropertyChanged never fires.
    /// </summary>
    public class StandaloneViewListProvider : IViewListProvider
    {
        public IReadOnlyCollection<ICadView> AllViews { get; } = new ICadView[0];

        public string HostAppSpecificNameForView => "View";

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }
    }
}
