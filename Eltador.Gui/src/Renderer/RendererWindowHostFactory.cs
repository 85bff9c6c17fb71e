using Eltador.Gui.WindowManagement;
using Unity;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Makes the one renderer host window and keeps <see cref="RendererWindowHostWindowRecord"/>
    /// pointing at it while it is open.
    /// </summary>
    public class RendererWindowHostFactory : WindowFactoryBase<RendererWindowHost>
    {
        [Dependency]
        public RendererWindowHostWindowRecord HostWindowRecord { get; set; }

        /// <summary>
        /// Shows the open host window, or a new one.
        /// </summary>
        public RendererWindowHost Show()
        {
            return CreateAndShow(window =>
            {
                HostWindowRecord.Window = window;
                window.Closed += (_, _) => HostWindowRecord.Window = null;
            });
        }
    }
}
