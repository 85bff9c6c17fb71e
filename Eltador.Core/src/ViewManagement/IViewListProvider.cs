using Eltador.Cad.Views;
using System.Collections.Generic;
using System.ComponentModel;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Interface for retrieving the list of Eltador Views and Native Cad Views that are attached to the loaded project
    /// </summary>
    public interface IViewListProvider : INotifyPropertyChanged
    {
        IReadOnlyCollection<ICadView> AllViews { get; }

        /// <summary>
        /// Returns name strings for display in the external model browser that are host App specific when view api is not used
        /// </summary>
        string HostAppSpecificNameForView { get; }
    }
}
