/*
 * Runs the standalone host on an STA thread, after first passing the empty method's name and 1 to
 * a helper.
 */
using Eltador.Host;

namespace Eltador.HostLauncher
{
	public class HostLauncher
	{
		private static void AmdPowerXpressRequestHighPerformance()
		{
			
		}
		
		[System.STAThread]
		private static void Main()
		{
			ManagedExportUtilities.OverwriteExportedMethodWithInteger("AmdPowerXpressRequestHighPerformance", 1);
			EltadorStandaloneHost.Main();
		}
	}
}
