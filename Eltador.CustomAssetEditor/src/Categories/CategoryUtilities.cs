using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.Assets;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.CustomAssetEditor.Categories
{
    /// <summary>
    /// Writes the project directory's categories, each with the ids of its assets, beside the exported assets
    /// ("Categories.json" in the output directory).
    /// </summary>
    public class CategoryUtilities
    {
        public const string CategoriesFileName = "Categories.json";

        private readonly CategoryProvider _categoryProvider;
        private readonly IFileSystemProvider _fileSystemProvider;

        public CategoryUtilities(CategoryProvider categoryProvider, IFileSystemProvider fileSystemProvider)
        {
            _categoryProvider = categoryProvider;
            _fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// A category without assets is written with an empty list; assets of no (or an unknown) category are left out.
        /// </summary>
        public void ExportCategories(string outputDirectory, IDictionary<Guid, IEnumerable<Guid>> assetsByCategory)
        {
            var categories = (_categoryProvider.Categories ?? Enumerable.Empty<Category>()).Select(c => new CustomAssetsCategory
            {
                Id = c.Id,
                Name = c.Name,
                IconPath = c.Icon,
                Assets = assetsByCategory.TryGetValue(c.Id, out var assets) ? assets.ToList() : new List<Guid>()
            }).ToArray();

            _fileSystemProvider.CreateDirectory(outputDirectory);
            _fileSystemProvider.WriteAllText(Path.Combine(outputDirectory, CategoriesFileName), JsonConvert.SerializeObject(categories, Formatting.Indented));
        }
    }
}
