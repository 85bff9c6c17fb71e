using log4net.Appender;
using log4net.Core;
using Rhino;
using System.Windows.Threading;

namespace ClippingPlanes
{
    /// <summary>
    /// Log Appender that writes to the Rhino command line
    /// </summary>
    public class RhinoConsoleAppender : AppenderSkeleton
    {
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="RhinoConsoleAppender"/> class.
        /// </summary>
        public RhinoConsoleAppender()
        {
            // Captures the dispatcher of the constructing thread, so log calls from any thread are
            // later marshalled back to that thread.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Rendered with the layout before dispatching, so the queued write only carries the
            // finished text.
            var message = RenderLoggingEvent(loggingEvent);

            DispatcherHelper.Do(dispatcher, () => RhinoApp.Write(message));
        }
    }
}
