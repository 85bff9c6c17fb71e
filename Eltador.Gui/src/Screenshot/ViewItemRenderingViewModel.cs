/*
 * Wraps one CAD view for the batch-rendering list. It holds a selection state and three flags
 * fixed at construction. Name and Document are read from the view on every access.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.Gui.Screenshot
{
    public class ViewItemRenderingViewModel : ObservableObject
    {
        private bool _isSelected;
        public ICadView View { get; }
        public bool IsFavorite { get; }
        public bool IsLinkedToPreset { get; }
        public bool HasExplicitSunPosition { get; }
        public string Name => View.Name;
        public ICadDocument Document => View.Document;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public ViewItemRenderingViewModel(ICadView view, bool isFavorite, bool isLinkedToPreset, bool hasExplicitSunPosition)
        {
            View = view;
            IsFavorite = isFavorite;
            IsLinkedToPreset = isLinkedToPreset;
            HasExplicitSunPosition = hasExplicitSunPosition;
        }

        /// <summary>
        /// Only Name is announced again, so a renamed view shows its new name; the three flags keep
        /// their constructed values.
        /// </summary>
        public void OnChanged()
        {
            RaisePropertyChanged(nameof(Name));
        }
    }
}
