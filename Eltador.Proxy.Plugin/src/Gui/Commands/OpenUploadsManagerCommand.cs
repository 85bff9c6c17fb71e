using Eltador.Commands;
using Eltador.Gui.Uploads;

namespace Eltador.Gui.Commands
{
    /// <summary>
    /// Provides carrier object for the command "open the uploads manager".
    /// </summary>
    public static class OpenUploadsManagerCommand
    {
        /// <summary>
        /// An executor for the command "open the uploads manager".
        /// </summary>
        public class Executor : CommandExecutor
        {
            private readonly IUploadsWindowFactory _windowFactory;

            public Executor(IUploadsWindowFactory windowFactory)
            {
                _windowFactory = windowFactory;
            }

            /// <inheritdoc />
            public override void Execute()
            {
                _windowFactory.Open();
            }
        }
    }
}
