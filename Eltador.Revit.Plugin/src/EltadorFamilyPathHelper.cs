/*
 * Builds paths to family (.rfa) and family template (.rft) files in a per-Revit-version folder
 * under the data directory, and reports whether the file exists. Both public methods append their
 * extension and hand off to one private helper.
 */
using Eltador.FileSystem;
using Eltador.IO;

using JetBrains.Annotations;

using System.IO;

namespace Eltador.Revit.Plugin
{
    [UsedImplicitly]
    public class EltadorFamilyPathHelper : IEltadorFamilyPathHelper
    {
        private readonly IRevitVersionInformation _versionInformation;
        private readonly ISpecialPaths _specialPaths;
        private readonly IFileSystemProvider _fileSystemProvider;

        public EltadorFamilyPathHelper(IRevitVersionInformation versionInformation,
            ISpecialPaths specialPaths, IFileSystemProvider fileSystemProvider)
        {
            _versionInformation = versionInformation;
            _specialPaths = specialPaths;
            _fileSystemProvider = fileSystemProvider;
        }

        public bool TryGetEltadorFamilyFilePath(string family, out string fullFamilyFilePath)
        {
            return TryGetEltadorFilePath(family + ".rfa", out fullFamilyFilePath);
        }

        public bool TryGetEltadorFamilyTemplateFilePath(string template, out string fullTemplateFilePath)
        {
            return TryGetEltadorFilePath(template + ".rft", out fullTemplateFilePath);
        }

        /// <summary>
        /// With version string V and family "Socket", the result is
        /// DataDirectory\RevitFamilies\V\Socket.rfa. The out path is filled in even when the file
        /// is missing and the method returns false.
        /// </summary>
        private bool TryGetEltadorFilePath(string fileName, out string absoluteFileName)
        {
            var revitVersion = RevitVersionMap.GetRevitVersionAsString(_versionInformation.RevitVersion);
            absoluteFileName = Path.Combine(_specialPaths.DataDirectory, "RevitFamilies", revitVersion, fileName);
            return _fileSystemProvider.Exists(absoluteFileName);
        }
    }
}
