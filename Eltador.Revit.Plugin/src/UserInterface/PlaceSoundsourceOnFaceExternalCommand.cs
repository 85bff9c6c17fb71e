/*
 * Revit external command that, when executed, asks RevitSound to start placing a sound source
 * through the surface placement strategy held in PlacementStrategy.
 */
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Eltador.Revit.Plugin.Sounds;

namespace Eltador.Revit.Plugin.UserInterface;

[Transaction( TransactionMode.Manual )]
[Regeneration( RegenerationOption.Manual )]
[Journaling( JournalingMode.NoCommandData )]
public class PlaceSoundsourceOnFaceExternalCommand : ExternalCommandWrapper<PlaceSoundsourceOnFaceExternalCommand.Command>
{
   public class Command : SimpleExternalBaseCommand
   {
      [Dependency]
      public RevitSound RevitSound { get; set; }

      [Dependency]
      public SurfaceSoundSourcePlacementStrategy PlacementStrategy { get; set; }

      protected override async Task ExecuteAsync()
      {
         // Both properties must be set before this runs; the command completes only once the
         // placement request task does.
         await RevitSound.RequestSoundSourcePlacementAsync( PlacementStrategy );
      }
   }
}
