/*
 * Holds one observable flag, IsExpanded, whose setter routes each assignment through the inherited
 * SetProperty helper on ObservableNode.
 */
namespace Eltador.Gui.Renderer
{
    using Core.Gui.Renderer;

    public class HelpPanelState : ObservableNode
    {
        private bool _isExpanded;

        public HelpPanelState()
        {
        }

        public bool IsExpanded
        {
            get { return this._isExpanded; }
            set { var change = this.SetProperty(ref this._isExpanded, value); }
        }
    }
}
