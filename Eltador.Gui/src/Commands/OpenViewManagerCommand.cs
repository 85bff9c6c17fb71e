using System.Diagnostics.CodeAnalysis;

using Eltador.Commands;
using Eltador.Gui.ViewManagement.Cad;
using Eltador.Logging;
using Eltador.Threading;

namespace Eltador.Gui.Commands
{
    /// <summary>
    /// Provides carrier object for the command "open view manager".
    /// </summary>
    public static class OpenViewManagerCommand
    {
        /// <summary>
        /// An executor for the command "open view manager".
        /// </summary>
        public class Executor : CommandExecutor
        {
            private readonly IViewListWindowFactory _viewListWindowFactory;

            /// <summary>
            /// Initializes a new instance of the <see cref="OpenViewManagerCommand.Executor"/> class.
            /// </summary>
            /// <param name="viewListWindowFactory">
            /// The view list window factory.
            /// </param>
            public Executor(IViewListWindowFactory viewListWindowFactory)
            {
                // No null check is made, so a null factory only fails later, when Execute runs.
                _viewListWindowFactory = viewListWindowFactory;
            }

            /// <inheritdoc />
            public override void Execute()
            {
                // Every run calls Show() again, so it is the factory, not this executor, that
                // decides whether a second view list window appears.
                _viewListWindowFactory.Show();
            }
        }
    }
}
