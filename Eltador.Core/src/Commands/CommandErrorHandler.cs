using System;
using Eltador.Gui;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;

namespace Eltador.Commands
{
  /// <summary>
  /// Central exception handler for command execution.
  /// Provides user friendly error feedback (custom error message and title) for exceptions thrown while executing a command.
  /// E.g. CommandExecutionException is displayed as a simple dialog with the exception.Message as text and a generic error title.
  /// </summary>
  public class CommandErrorHandler
  {
    private readonly IInteractionProvider _interactionProvider;
    private readonly IRendererWindowInteractionProvider _rendererWindowInteractionProvider;
    private readonly ILogger _logger;

    public CommandErrorHandler(IInteractionProvider interactionProvider, IRendererWindowInteractionProvider rendererWindowInteractionProvider, ILogger logger)
    {
      _interactionProvider = interactionProvider;
      _rendererWindowInteractionProvider = rendererWindowInteractionProvider;
      _logger = logger;
    }

    /// <summary>
    /// Central exception handling for command execution.
    /// </summary>
    /// <param name="ex">Caught exception.</param>
    /// <param name="interactionProvider">Optional interaction provider which is to be used to display the feedback.</param>
    public virtual void HandleException(Exception ex, IInteractionProvider interactionProvider = null)
    {
      // Determine which interaction provider to use:
      // If no optional interaction provider is passed, use the renderer window when it has the user focus, otherwise the default one.
      interactionProvider ??= _rendererWindowInteractionProvider.IsRendererWindowInitialized && _rendererWindowInteractionProvider.CheckRendererHasUserFocus()
                                  ? _rendererWindowInteractionProvider
                                  : _interactionProvider;

      // Known exception types get dedicated dialogs. Not-started and license errors are shown
      // without logging. CommandExecutionException is logged with its Method before its message is
      // shown. OperationCanceledException, including a TaskCanceledException from a cancelled
      // capture, ends silently. Anything else is logged and its raw Message is shown under the
      // generic title.
      switch (ex)
      {
        case EltadorNotStartedException:
          interactionProvider.RequestAcknowledgment(Localization.Commands.Shared_EltadorNotStarted_Title, Localization.Commands.Shared_EltadorNotStarted_Body);
          break;
        case EltadorLicenseInvalidException:
          interactionProvider.RequestAcknowledgment(Localization.Commands.Shared_Unlicensed_Title, string.Format(Localization.Commands.Shared_Unlicensed_Body, ex.Message));
          break;
        case CommandExecutionException commandExecutionException: // exceptions that could normally be thrown in triggering command line Handlers
          _logger.LogException(ex, $"Error executing {commandExecutionException.Method}.", LogLevel.Error);
          interactionProvider.RequestAcknowledgment(Localization.Commands.Shared_GenericError_Title, ex.Message);
          break;
        case OperationCanceledException:
          break;
        default:
          _logger.LogException(ex);
          interactionProvider.RequestAcknowledgment(Localization.Commands.Shared_GenericError_Title, ex.Message);
          break;
      }
    }
  }
}
