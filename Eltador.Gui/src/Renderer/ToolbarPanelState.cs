namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Holds whether the toolbar panel is expanded; it starts expanded.
    /// </summary>
    public class ToolbarPanelState : ObservableObject, IToolbarPanelState
    {
        private bool _isExpanded = true;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
