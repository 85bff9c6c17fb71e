/*
 * Activities that can be registered as reasons blocking live updates.
 */
namespace Eltador.WorldTransfer
{
	public enum LiveUpdateBlockingReason
	{
		BatchRendering,

		BimMode,

		Capturing,

		VideoExport,

		StandaloneExport
	}
}
