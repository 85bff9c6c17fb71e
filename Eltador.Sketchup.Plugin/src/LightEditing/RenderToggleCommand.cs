/*
 * Provides a command whose title and help text follow the render service's running state. Its
 * nested task either prepares shadows on the active model while the service is running, or starts
 * rendering while it is stopped. Starting checks preferences, takes a session lock and renders
 * shadows. The lock is held until the render stops or starting throws, and both paths release it
 * through one helper.
 */
using Microsoft.Practices.Unity;
using System;

namespace LightEditing
{
    public class RenderToggleCommand : CommandBase<RenderToggleCommand.LaunchRenderWindowTask>
    {
        private readonly RenderService renderService;
        private const string SeparateWindowDescription = "Start Eltador in separate window";
        public RenderToggleCommand(IUnityContainer container, RenderService renderService)
            : base(container)
        {
            this.renderService = renderService;
            Title = StringTable.GetString2(11008);
            HelpText = StringTable.GetString2(11035);
            IconName = StringTable.GetString2(11100);
            // Sets the title and help text from the current state right away, since the events
            // below fire only on later changes.
            UpdateTitle(this, EventArgs.Empty);
            this.renderService.EltadorStarted += UpdateTitle;
            this.renderService.EltadorStopped += UpdateTitle;
        }

        /// <summary>
        /// Chooses between the running and idle string-table entries by reading IsRunning, so the
        /// event sender and arguments play no part.
        /// </summary>
        private void UpdateTitle(object sender, EventArgs e)
        {
            if (renderService.IsRunning)
            {
                Title = StringTable.GetString2(10918);
                HelpText = StringTable.GetString2(10943);
            }
            else
            {
                Title = StringTable.GetString2(11008);
                HelpText = StringTable.GetString2(11035);
            }
        }

        public class LaunchRenderWindowTask : Command
        {
            private readonly RenderService renderService;
            private readonly ISessionLockFactory sessionLockFactory;
            private readonly IErrorLogger errorLogger;
            private readonly ShadowStudyRunner shadowStudyRunner;
            private readonly IPreferenceReader preferenceReader;
            private readonly IMessageNotifier messageNotifier;
            private readonly ToolHost toolHost;

            private IDisposable sessionLock;
            public LaunchRenderWindowTask(
                RenderService renderService, 
                ToolHost toolHost, 
                ISessionLockFactory sessionLockFactory, 
                IErrorLogger errorLogger, 
                ShadowStudyRunner shadowStudyRunner, 
                IPreferenceReader preferenceReader, 
                IMessageNotifier messageNotifier) : base()
            {
                this.renderService = renderService;
                this.toolHost = toolHost;
                this.sessionLockFactory = sessionLockFactory;
                this.errorLogger = errorLogger;
                this.shadowStudyRunner = shadowStudyRunner;
                this.preferenceReader = preferenceReader;
                this.messageNotifier = messageNotifier;
            }

            /// <summary>
            /// When the service reports neither running nor stopped, neither branch matches and the
            /// call does nothing.
            /// </summary>
            public override void Execute()
            {
                if (renderService.IsRunning)
                {
                    // Hands PrepareOnRunning to the notifier, which supplies the status message
                    // that the shadow preparation reports to.
                    messageNotifier.Notify(
                        PrepareOnRunning,
                        new NotificationTypes.NotificationOptions
                        {
                            InvisibleTime = TimeSpan.FromSeconds(2)
                        });
                }
                else if (renderService.IsStopped)
                {
                    // Drops any lock still held from an earlier start before StartRendering can
                    // take a new one.
                    ReleaseSessionLock();
                    messageNotifier.Notify(
                        StartRendering,
                        new NotificationTypes.NotificationOptions());
                }
            }

            /// <summary>
            /// The null-conditional dispose lets this run when no lock is held, and resetting the
            /// field keeps a later call from disposing the same lock twice.
            /// </summary>
            private void ReleaseSessionLock()
            {
                sessionLock?.Dispose();
                sessionLock = null;
            }

            private void PrepareOnRunning(IStatusMessage status)
            {
                shadowStudyRunner.PrepareShadows(
                    toolHost.ActiveModel,
                    status);
            }

            private void StartRendering(IStatusMessage status)
            {
                status.Show(
                    NotificationTypes.NotificationFactory.Create(
                        0, StringTable.GetString2(11858)),
                    NotificationTypes.NotificationKind.Normal);

                // If preferences forbid starting, this returns after the first progress message,
                // so no lock is taken and nothing is rendered.
                if (!preferenceReader.CanStart())
                {
                    return;
                }

                var message = StringTable.GetString2(11915);
                status.Show(
                    NotificationTypes.NotificationFactory.Create(
                        2, message),
                    NotificationTypes.NotificationKind.Normal);

                try
                {
                    // The lock is taken before subscribing and rendering, so both the stopped
                    // handler and the catch block have a lock to release.
                    sessionLock = sessionLockFactory.CreateLock();
                    renderService.EltadorStopped += OnRenderStopped;
                    shadowStudyRunner.RenderShadows(status, toolHost.ActiveModel);
                }
                catch (Exception ex)
                {
                    // On any exception the lock is released here, and the error is logged rather
                    // than rethrown.
                    ReleaseSessionLock();
                    errorLogger.LogError(ex);
                }
            }

            private void OnRenderStopped(object sender, EventArgs e)
            {
                ReleaseSessionLock();
            }
        }
    }
}
