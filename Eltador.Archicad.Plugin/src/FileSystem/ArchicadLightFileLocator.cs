/*
 * Finds IES light profile files by file name and reads their bytes through the host API.
 * CreateIesFileLocatorSession returns a session that has already enumerated the files the host
 * reports, keeping a case-insensitive map from file name to full location. TryGetIesFileContent
 * looks a profile name up in that map and copies the file's bytes out of the host's read callback.
 */
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.FileSystem
{
	public class ArchicadLightFileLocator
	{
		private readonly IHostApi _hostApi;
		private readonly ILogger _logger;

		public ArchicadLightFileLocator(IHostApi hostApi, ILogger logger)
		{
			_hostApi = hostApi;
			_logger = logger;
		}

		public IIesFileLocatorSession CreateIesFileLocatorSession()
		{
			var session = new IesFileLocatorSession(this);
			// Init fills the lookup map; without it every TryGetIesFileContent call would return
			// false.
			session.Init();
			return session;
		}

		private class IesFileLocatorSession : IIesFileLocatorSession
		{
			private readonly IHostApi _hostApi;
			private readonly ILogger _logger;
			
			private readonly Dictionary<string, PathString> _files = new(StringComparer.InvariantCultureIgnoreCase);

			public IesFileLocatorSession(ArchicadLightFileLocator parent)
			{
				// Necessary to avoid use of disposed "container" object
				_hostApi = parent._hostApi;
				_logger = parent._logger;
			}

			public void Init()
			{
				// Search the Archicad root directory and all the subdirectories recursively
				_hostApi.ACWAPI_EnumerateAllFiles(location =>
				{
					var filename = Path.GetFileName(location);
					if (filename != null && String.Equals(Path.GetExtension(filename), ".ies", StringComparison.InvariantCultureIgnoreCase))
					{
						// Keys are bare file names, so two .ies files with the same name in
						// different folders collide and the one enumerated last wins.
						_files[filename] = location;
					}

					return true;
				});
			}

			public bool TryGetIesFileContent(string iesProfileName, out byte[]? iesFileContent, out string? iesFilePath)
			{
				iesFileContent = null;
				iesFilePath = null;
				byte[]? tempIesFileContent = null;
				// The profile name must include the .ies extension to match a key; case is
				// ignored.
				if (!_files.TryGetValue(iesProfileName, out var iesFilePathTemp))
				{
					return false;
				}

				var success = false;
				// success is only set inside the callback, so a NoError result whose callback
				// never ran or failed to copy still returns false, and both outputs stay null.
				if (_hostApi.ACWAPI_ReadFile(iesFilePathTemp, (ptr, size) =>
				    {
					    try
					    {
						    tempIesFileContent = new byte[size];
						    Marshal.Copy(ptr, tempIesFileContent, 0, (int)size);
						    success = true;
					    }
					    catch (Exception e)
					    {
						    _logger.LogException(e);
						    success = false;
					    }
				    }) != Archicad.ArchicadApi.HostApiErrCode.NoError
				    || !success)
				{
					return false;
				}
				
				iesFilePath = iesFilePathTemp.ToString();
				iesFileContent = tempIesFileContent;
				return true;
			}
		}
	}
}
