using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Unity;

namespace MaterialConversion
{
  /// <summary>
  /// Refreshes the rendered view of the current Revit document.
  /// </summary>
  [TransactionAttribute(TransactionMode.Manual)]
  [RegenerationAttribute(RegenerationOption.Manual)]
  [JournalingAttribute(JournalingMode.UsingCommandData)]
  public class StartupInitializer : ExternalCommandBase
  {
    /// <summary>
    /// The Manual transaction mode means Revit opens no transaction for this command, so anything
    /// the refresh changes in the model must open its own.
    /// </summary>
    protected override async Task RunAsync(IUnityContainer container)
    {
      // Awaited so that the command does not finish before the refresh has been raised.
      await container.Resolve<ViewRenderService>().RaiseRefreshedAsync();
    }
  }
}
