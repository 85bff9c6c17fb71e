using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.ViewManagement;

namespace Eltador.Host
{
    /// <summary>
    /// Holds the view it is given; there are no documents, so ExportedDocument follows the view's.
    /// </summary>
    public class StandaloneExportedViewProvider : ObservableObject, IExportedViewProvider
    {
        private ICadView _exportedView;

        public ICadView ExportedView
        {
            get => _exportedView;
            set
            {
                if (SetProperty(ref _exportedView, value))
                {
                    RaisePropertyChanged(nameof(ExportedDocument));
                }
            }
        }

        public ICadDocument ExportedDocument => _exportedView?.Document;
    }
}
