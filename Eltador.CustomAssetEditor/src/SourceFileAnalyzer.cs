using System.IO;
using System.Linq;
using glTFLoader;

namespace Eltador.CustomAssetEditor
{
	/// <summary>
	/// Helper class for checking if a file came from Eltador (is an official asset)
	/// </summary>
	public static class SourceFileAnalyzer
	{
		/// <summary>
		/// Checks if a file passed to the application is an official Eltador asset (has required extensions)
		/// </summary>
		/// <param name="file">Path to the file, can be a directory</param>
		/// <returns>True if an asset is an official asset (ENS_buffer extension is required), otherwise false</returns>
		public static bool IsOfficialEltadorAssetFile(string file)
		{
			//Workaround - other file types might be passed
			if (Path.GetExtension(file) != ".gltf")
				return false;

			// Parses the whole glTF file; a missing or malformed file throws here rather than
			// returning false.
			var model = Interface.LoadModel(file);
			string[] extensionsRequired = model.ExtensionsRequired;
			// ExtensionsRequired is null when the file lists none, which counts as not official.
			return extensionsRequired != null && extensionsRequired.Contains("ENS_buffer");
		}
	}
}
