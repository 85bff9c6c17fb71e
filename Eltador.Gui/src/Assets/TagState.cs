/*
 * Pairs a query group snapshot with a checkbox state. The state starts from the snapshot's
 * IsActive value, then changes on its own and raises notifications through SetProperty.
 */
namespace Eltador.Gui.Assets
{
    public class TagState : ObservableObject
    {
        public TagState(QueryGroupSnapshot snapshot)
        {
            Snapshot = snapshot;
            _isChecked = snapshot.IsActive;
        }

        public QueryGroupSnapshot Snapshot { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        private bool _isChecked;
    }
}
