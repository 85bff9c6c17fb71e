using System.Collections.ObjectModel;

namespace Eltador.Gui.Panorama
{
    /// <summary>
    /// The panoramas to choose from, how they are grouped, and the chosen one.
    /// </summary>
    public class PanoramaListViewModel : ObservableObject
    {
        private PanoramaGrouping _grouping;
        private PanoramaViewModel _selectedPanorama;

        public ObservableCollection<PanoramaViewModel> Panoramas { get; } = new ObservableCollection<PanoramaViewModel>();

        public PanoramaGrouping Grouping
        {
            get => _grouping;
            set => SetProperty(ref _grouping, value);
        }

        public PanoramaViewModel SelectedPanorama
        {
            get => _selectedPanorama;
            set => SetProperty(ref _selectedPanorama, value);
        }
    }
}
