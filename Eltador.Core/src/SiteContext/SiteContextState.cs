namespace Eltador.SiteContext
{
    /// <summary>
    /// Whether the site context transformation is being edited; commands that would capture or
    /// export the scene are locked meanwhile.
    /// </summary>
    public class SiteContextState : ObservableObject
    {
        private bool _isEditModeEnabled;

        public bool IsEditModeEnabled
        {
            get => _isEditModeEnabled;
            set => SetProperty(ref _isEditModeEnabled, value);
        }
    }
}
