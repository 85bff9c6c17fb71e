/*
 * Provides project settings for the standalone host; construction is left to the base class, and
 * every read of FirstStepsUrl throws NotSupportedException.
 */
using Eltador.Core;

namespace Eltador.Host
{
	/// <summary>
	/// Standalone implementation of project settings.
	/// </summary>
	public class StandaloneProjectSettings : ProjectSettings
	{
		public StandaloneProjectSettings( IFileSystemProvider fileSystemProvider, ILogger logger )
			: base( fileSystemProvider, logger )
		{
		}

		public override string		FirstStepsUrl
		{
			get { throw new System.NotSupportedException(); }
		}
	}
}
