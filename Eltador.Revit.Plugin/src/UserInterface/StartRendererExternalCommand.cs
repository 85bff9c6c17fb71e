/*
 * Start command for the ribbon. The outer class carries Revit's transaction, regeneration and
 * journaling attributes and wraps the nested Command. The nested Command asks its injected
 * RevitRenderingSync to start the renderer asynchronously.
 */
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Eltador.Revit.Plugin.RenderingSync;

namespace Eltador.Revit.Plugin.UserInterface
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Journaling(Autodesk.Revit.Attributes.JournalingMode.UsingCommandData)]
    public class StartRendererExternalCommand : ExternalCommandWrapper<StartRendererExternalCommand.Command>
    {
        public class Command : SimpleExternalBaseCommand
        {
            /// <summary>
            /// The base class fills this before ExecuteAsync runs, because it is public and marked
            /// Dependency.
            /// </summary>
            [Dependency]
            public RevitRenderingSync RevitRenderingSync { get; set; }

            protected override async Task ExecuteAsync()
            {
                await RevitRenderingSync.RequestStartRendererAsync();
            }
        }
    }
}
