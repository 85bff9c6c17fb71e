/*
 * Stores an external document file name on a component definition and resolves it back to a usable
 * path. A relative name is tried against the directory of the definition's own path and then
 * against the directory of the model's path. The first combination that the file system provider
 * reports as existing wins; otherwise the stored name comes back unchanged.
 */
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SerializedExternalDocumentAttributesSerializer
    {
        private readonly IFileSystemProvider _fileSystemProvider;

        public SerializedExternalDocumentAttributesSerializer(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public const string DictionaryName = "Eltador.Proxy";
        public const string DataKey = "FileName";
        private readonly char[] _invalidChars = Path.GetInvalidPathChars();

        /// <summary>
        /// Returns null only when no name is stored; otherwise an exception inside the resolution
        /// steps still yields either a resolved path or the raw stored name.
        /// </summary>
        public string? ReadFrom(IComponentDefinition definition)
        {
            var fileName = definition.AttributeDictionary(DictionaryName)?[DataKey];
            try
            {
                if (string.IsNullOrEmpty(fileName))
                    return null;
                // Names with invalid path characters are returned untouched before any Path method
                // sees them.
                if (fileName.IndexOfAny(_invalidChars) >= 0)
                    return fileName;
                if (Path.IsPathRooted(fileName))
                    return fileName;
                foreach (string relativeTargetPath in GetRelativeTargetPaths(definition))
                {
                    if (!string.IsNullOrEmpty(relativeTargetPath) && relativeTargetPath.IndexOfAny(_invalidChars) < 0)
                    {
                        string? directoryName = Path.GetDirectoryName(relativeTargetPath);
                        if (directoryName != null)
                        {
                            // On Windows, a stored parts\door.skp and a definition path
                            // C:\lib\a.skp give C:\lib\parts\door.skp.
                            string combine = Path.Combine(directoryName, fileName);
                            if (_fileSystemProvider.Exists(combine))
                                return combine;
                        }
                    }
                }

                return fileName;
            }
            catch
            {
                return fileName;
            }
        }

        /// <summary>
        /// Yields candidates lazily, so the model path is read only when the definition's own path
        /// did not resolve.
        /// </summary>
        private IEnumerable<string> GetRelativeTargetPaths(IComponentDefinition definition)
        {
            yield return definition.Path;
            yield return definition.Model.Path;
        }

        public void WriteTo(IComponentDefinition definition, string externalDocumentFile)
        {
            IAttributeDictionary dictionary = definition.AttributeDictionary(DictionaryName, create: true);
            dictionary[DataKey] = externalDocumentFile;
        }
    }
}
