using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using System.ComponentModel;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Interface for retrieving the start-up view or the home-view
    /// </summary>
    public interface IExportedViewProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Settable, while the document is derived and can be null if no view is set.
        /// </summary>
        ICadView? ExportedView { get; set; }
        ICadDocument? ExportedDocument { get; }
    }
}
