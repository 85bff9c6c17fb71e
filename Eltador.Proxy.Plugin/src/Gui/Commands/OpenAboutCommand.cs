using Eltador.Commands;
using Eltador.Gui.AboutBox;

namespace Eltador.Gui.Commands
{
    /// <summary>
    /// Provides carrier object for the command "open the about box".
    /// </summary>
    public static class OpenAboutCommand
    {
        /// <summary>
        /// An executor for the command "open the about box".
        /// </summary>
        public class Executor : CommandExecutor
        {
            private readonly IAboutBoxWindowFactory _windowFactory;

            public Executor(IAboutBoxWindowFactory windowFactory)
            {
                _windowFactory = windowFactory;
            }

            /// <inheritdoc />
            public override void Execute()
            {
                _windowFactory.ShowDialog();
            }
        }
    }
}
