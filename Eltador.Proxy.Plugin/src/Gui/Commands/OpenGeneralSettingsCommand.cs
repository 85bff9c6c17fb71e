using Eltador.Commands;
using Eltador.Gui.Settings.General;

namespace Eltador.Gui.Commands
{
    /// <summary>
    /// Provides carrier object for the command "open the general settings".
    /// </summary>
    public static class OpenGeneralSettingsCommand
    {
        /// <summary>
        /// An executor for the command "open the general settings".
        /// </summary>
        public class Executor : CommandExecutor
        {
            private readonly IGeneralSettingsWindowFactory _windowFactory;

            public Executor(IGeneralSettingsWindowFactory windowFactory)
            {
                _windowFactory = windowFactory;
            }

            /// <inheritdoc />
            public override void Execute()
            {
                _windowFactory.Show();
            }
        }
    }
}
