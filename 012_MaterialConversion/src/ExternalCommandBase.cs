/*
 * Base for Revit commands that look up the add-in's Unity container and pass their real work,
 * RunAsync, to the container's task scheduler instead of doing it inside Execute.
 */
namespace MaterialConversion {
  using System;
  using System.Threading.Tasks;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.UI;
  using Unity;

  public abstract class ExternalCommandBase : IExternalCommand {
    protected ExternalCommandBase () {
    }

    public Result Execute (ExternalCommandData commandData, ref string message, ElementSet elements) {
      var container = ApplicationExtensions.GetContainer(commandData.Application);
      try {
        container.Resolve<ITaskScheduler>().ExecuteAsync(() => this.RunAsync(container));
        // Succeeded is returned as soon as the work is handed over, because the value ExecuteAsync
        // returns is not awaited here.
        return Result.Succeeded;
      } catch (Exception exception) {
        Log2.LogException(ErrorContextFactory.CreateLogger<ExternalCommandBase>(container.Resolve<ILoggerFactory>()), exception);
        return Result.Failed;
      }
    }
    protected abstract Task RunAsync (IUnityContainer container);
  }
}
