using System.ComponentModel;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Whether the renderer window's toolbar panel is expanded, observable for bindings.
    /// </summary>
    public interface IToolbarPanelState : INotifyPropertyChanged
    {
        bool IsExpanded { get; set; }
    }
}
