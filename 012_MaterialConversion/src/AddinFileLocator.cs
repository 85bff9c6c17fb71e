/*
 * Builds the expected location of an add-in file or its manifest for the running Revit version and
 * reports whether that file exists. Both public methods add a suffix from string resources to the
 * name and then call one shared path builder.
 */
namespace MaterialConversion
{
	using System.IO;

	/// <summary>
	/// Locates add-in files for the running Revit version.
	/// </summary>
	public class AddinFileLocator
	{
		#region Private Fields

		private readonly IRevitVersionInfo _VersionInfo;
		private readonly IPathProvider _PathProvider;

		#endregion Private Fields

		#region Public Constructors

		public AddinFileLocator(IRevitVersionInfo versionInfo, IPathProvider pathProvider)
		{
			_VersionInfo = versionInfo;
			_PathProvider = pathProvider;
		}

		#endregion Public Constructors

		#region Public Methods

		public bool TryGetAddinPath(string name, out string path)
		{
			return TryGetPath(name + StringResources.ReadString(340), out path);
		}

		public bool TryGetManifestPath(string name, out string path)
		{
			return TryGetPath(name + StringResources.ReadString(349), out path);
		}

		#endregion Public Methods

		#region Private Methods

		private bool TryGetPath(string fileName, out string path)
		{
			var versionLabel = LabelLookup.GetLabel(_VersionInfo.RevitVersion);
			// The path is the provider's root, two folders from string resources, the current
			// version's label, then the file name. The path is still set when false is returned.
			path = Path.Combine(_PathProvider.RootPath, StringResources.ReadString(358), StringResources.ReadString(367), versionLabel, fileName);
			return File.Exists(path);
		}

		#endregion Private Methods
	}
}
