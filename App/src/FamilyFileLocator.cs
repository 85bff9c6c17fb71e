/*
 * Builds the expected path of a cached family file and reports whether a file exists there. The
 * path is the configured cache root, a fixed subfolder, the Revit version name and the file name.
 * The two public lookups differ only in the suffix appended to the family name.
 */
using System.IO;
using Autodesk.Revit.UI;
using Eltador.Common.Extensions;

namespace App
{
	public class FamilyFileLocator
	{
		private readonly IRevitInfo revitInfo;

		private readonly CacheSettings cacheSettings;

		public FamilyFileLocator(IRevitInfo revitInfo, CacheSettings cacheSettings)
		{
			this.revitInfo = revitInfo;
			this.cacheSettings = cacheSettings;
		}

		public bool FindFamilyFile(string familyName, out string filePath)
		{
			return this.TryGetFamilyPath(familyName + EmbeddedStrings.GetString(4113), out filePath);
		}

		public bool FindFamilyFileAlternate(string familyName, out string filePath)
		{
			return this.TryGetFamilyPath(familyName + EmbeddedStrings.GetString(4122), out filePath);
		}

		private bool TryGetFamilyPath(string fileName, out string filePath)
		{
			string versionName = RevitVersions.GetVersionName(this.revitInfo.RevitVersion);
			// filePath is set even when the file is missing, so callers can report the location
			// they tried.
			filePath = Path.Combine(this.cacheSettings.RootPath, EmbeddedStrings.GetString(4131), versionName, fileName);
			return File.Exists(filePath);
		}
	}
}
