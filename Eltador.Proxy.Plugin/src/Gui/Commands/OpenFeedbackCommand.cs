using Eltador.Commands;
using Eltador.Gui.Feedback;

namespace Eltador.Gui.Commands
{
    /// <summary>
    /// Provides carrier object for the command "open the feedback dialog".
    /// </summary>
    public static class OpenFeedbackCommand
    {
        /// <summary>
        /// An executor for the command "open the feedback dialog".
        /// </summary>
        public class Executor : CommandExecutor
        {
            private readonly FeedbackWindowFactory _windowFactory;

            public Executor(FeedbackWindowFactory windowFactory)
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
