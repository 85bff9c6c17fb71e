using Eltador.CustomAssetEditor;
using Eltador;

namespace Eltador.CustomAssetEditorLauncher
{
    public class CustomAssetEditorLauncher
    {
        /// <summary>
        /// Body stays empty; only the export's name and slot matter.
        /// </summary>
        private static void AmdPowerXpressRequestHighPerformance()
		{
			// Exported without implementation.
		}

		[System.STAThread]
        private static void Main()
        {
			// Override the exported function in the launcher
			// to be picked up by the main engine code.
			ManagedExportUtilities.OverwriteExportedMethodWithInteger("AmdPowerXpressRequestHighPerformance", 1u);
			
			// The export must be overwritten before the editor starts, so the driver reads 1 when
			// the engine initialises graphics.
			App.RunFromLauncher();
        }
    }
}
