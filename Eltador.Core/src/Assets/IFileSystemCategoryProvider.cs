using System.Collections.Generic;

namespace Eltador.Assets
{
	/// <summary>
	/// Defines an interface for retrieving file-based categories for an offline asset directory
	/// derived from file system structure.
	/// </summary>
	public interface IFileSystemCategoryProvider
	{
		/// <summary>
		/// Gets the collection of file based categories from the given source directory where the <see cref="string"/> key
		/// represents the relative path to the category residing within the given <paramref name="sourceDirectory"/> starting
		/// from a seperate prefix and the value is the corresponding <see cref="FileBasedCategoryData"/>.
		/// </summary>
		/// <param name="sourceDirectory">The directory that will be scanned for file-based categories.</param>
		IReadOnlyDictionary<string, FileBasedCategoryData> GetFileSystemCategories(string sourceDirectory);
	}
}
