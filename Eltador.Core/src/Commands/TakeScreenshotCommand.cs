using Eltador.Screenshot;

namespace Eltador.Commands
{
    using Commands = Eltador.Localization.Commands;

    /// <summary>
    /// Takes a screenshot of the renderer view into the file the user picks (or the automatic
    /// folder). Available while the renderer can capture.
    /// </summary>
    public class TakeScreenshotCommand : CaptureStateDependentCommand<TakeScreenshotCommand.Executor>
    {
        public TakeScreenshotCommand()
        {
            Title = Commands.TakeScreenshot_Title;
            FixedHelpText = Commands.TakeScreenshot_HelpText;
        }

        public class Executor : CommandExecutor
        {
            private readonly ScreenshotExecutor _screenshotExecutor;

            public Executor(ScreenshotExecutor screenshotExecutor)
            {
                _screenshotExecutor = screenshotExecutor;
            }

            public override void Execute()
            {
                _screenshotExecutor.TakeScreenshotAsync().GetAwaiter().GetResult();
            }
        }
    }
}
