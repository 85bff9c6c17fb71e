using Eltador.IO;

namespace Eltador
{
    /// <summary>
    /// Reads the product version stamped into the build.
    /// </summary>
    public class ProductVersionReader : IProductVersionReader
    {
        private readonly VersionReader _versionReader;

        public ProductVersionReader(IApplicationDirectories applicationDirectories)
        {
            _versionReader = new VersionReader(applicationDirectories);
        }

        public string ReadVersion() => _versionReader.ReadProductVersion();
    }
}
