/*
 * Revit external command that, when executed, asks the stored renderings service to take a
 * screenshot.
 */
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Eltador.Revit.Plugin.RenderingSync;

namespace Eltador.Revit.Plugin.UserInterface;

[Transaction( TransactionMode.Manual )]
[Regeneration( RegenerationOption.Manual )]
[Journaling( JournalingMode.NoCommandData )]
public class RevitTakeScreenshotExternalCommand : ExternalCommandWrapper<RevitTakeScreenshotExternalCommand.Command>
{
   public class Command : SimpleExternalBaseCommand
   {
      [Dependency]
      public RevitStoredRenderings RevitStoredRenderings { get; set; }

      protected override async Task ExecuteAsync()
      {
         // RevitStoredRenderings must be set beforehand; the command ends when the screenshot
         // request task completes.
         await RevitStoredRenderings.RequestTakeScreenshotAsync();
      }
   }
}
