namespace Access
{
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;
    using Rhino;
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Appender that writes log messages to the Rhino command line.
    /// </summary> 
    public class RhinoAppender : AppenderSkeleton
    {
        /// <summary>
        /// Captured at construction, so log output is always marshalled to the thread that created
        /// the appender, whichever thread raises the logging event.
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Logger constructor.
        /// </summary>
        public RhinoAppender() { dispatcher = Dispatcher.CurrentDispatcher; }

        /// <summary>
        /// Appends a logging message.
        /// </summary>
        /// <param name="loggingEvent">The message appended to the log event.</param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            // Rendered here on the logging thread, so the queued write carries the final text and
            // no longer needs the event.
            string message = RenderLoggingEvent(loggingEvent);
            // Logging from other threads on main thread due to unchecked Rhino 5 RhinoApp.WriteLine
            // calls in other operations that would crash memory when wrapped already
            DispatcherInvoker.BeginInvoke(dispatcher, new Action(() => RhinoApp.Write(message)));
        }
    }
}
