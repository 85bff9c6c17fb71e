/*
 * Extends a query hit group with an English name and icon path, both settable only during object
 * initialization.
 */
using Newtonsoft.Json.Linq;

namespace Eltador.Assets
{
    public class FileSystemCategoryHitGroup : QueryHitGroup
    {
        public string EnglishName { get; init; }

        public string IconPath { get; init; }
    }
}
