/*
 * Runs a ribbon command by building a container for the current application, resolving T with that
 * UIApplication as an override, and executing it only when CanExecute returns true. Skipping
 * execution still returns Succeeded. Each failure returns Failed and shows a dialog, and setup and
 * other exceptions are also logged.
 */
namespace App
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using Eltador.Common;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Represents a generic command used by the ribbon controls.
    /// </summary>
    /// <typeparam name="T">A type implementing the actual command.</typeparam>
    public class ResolvingCommand<T> : IExternalCommand
        where T : IRibbonCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var container = ContainerFactory.Create(commandData.Application);

            try
            {
                // The override supplies the command's own UIApplication wherever resolving T needs
                // a UIApplication.
                var command = container.Resolve<T>(new DependencyOverride<UIApplication>(commandData.Application));
                if (command.CanExecute())
                {
                    command.Execute();
                }

                return Result.Succeeded;
            }
            catch (ResolutionFailure)
            {
                TaskDialog.Show(EmbeddedStrings.GetString(7462), EmbeddedStrings.GetString(7501));

                return Result.Failed;
            }
            catch (CommandSetupException ex)
            {
                LogWriter.Error(LoggerProvider.GetLogger<T>(), $"Failed to create a new instance of type '{ex.TargetType}': {ex.Message}");

                TaskDialog.Show(EmbeddedStrings.GetString(7649), $"Failed to create a new instance of type '{ex.TargetType}': {ex.Message}");

                return Result.Failed;
            }
            catch (System.Exception ex)
            {
                // Catch order matters: this general handler only sees exceptions that neither
                // handler above matched.
                LogWriter.LogException(LoggerProvider.GetLogger<T>(), ex, null, LogLevel.Error);

                TaskDialog.Show(EmbeddedStrings.GetString(7649), $"Failed to create a new instance of type '{ typeof(T).Name}': {ex.Message}");

                return Result.Failed;
            }
        }
    }
}
