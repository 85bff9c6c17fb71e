using System;
using System.Collections.Generic;

namespace LightEditing
{
    // ReSharper disable once InconsistentNaming
    public class TexturePathResolver
    {
        public const string ProxySchemaName = "Eltador.Proxy";
        public const string FileNameAttributeName = "FileName";

        private readonly IFileSystem fileSystem;

        private readonly Char[] invalidPathChars = System.IO.Path.GetInvalidPathChars();

        public TexturePathResolver(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Returns null when no file name is stored; otherwise returns a resolved existing path or
        /// the stored value unchanged.
        /// </summary>
        public string ResolvePath(EntityKey instance)
        {
            var attributeDictionary = instance.AttributeDictionary(ProxySchemaName, false);
            var serialization = attributeDictionary == null ? null : attributeDictionary[FileNameAttributeName];

            try
            {
                if (String.IsNullOrEmpty(serialization))
                {
                    return null;
                }

                // Path methods throw on these characters, so such values are returned as stored.
                if (serialization.IndexOfAny(invalidPathChars) >= 0)
                {
                    // The path contains some invalid characters - return it unchanged
                    return serialization;
                }

                if (System.IO.Path.IsPathRooted(serialization))
                {
                    // The path is rooted, no more need to correct it
                    return serialization;
                }

                // The path is potentially not rooted. Try to resolve it relative to the directories of the entity and its model
                foreach (string potentialPath in GetPotentialStartDirectories(instance))
                {
                    if (String.IsNullOrEmpty(potentialPath))
                    {
                        continue;
                    }

                    if (potentialPath.IndexOfAny(invalidPathChars) >= 0)
                    {
                        // The path contains some invalid characters - skip it
                        continue;
                    }

                    // Each start path names a file, so its folder is used; a root path has no
                    // folder and is skipped.
                    string candidate = System.IO.Path.GetDirectoryName(potentialPath);

                    if (candidate == null)
                    {
                        continue;
                    }

                    candidate = System.IO.Path.Combine(candidate, serialization);

                    if (this.fileSystem.Exists(candidate))
                    {
                        return candidate;
                    }
                }

                // We did not find a valid candidate
                return serialization;
            }
            catch
            {
                // In case the serialization did not contain a valid path, simply return it
                return serialization;
            }
        }

        private IEnumerable<string> GetPotentialStartDirectories(EntityKey whichInstance)
        {
            yield return whichInstance.Path;
            yield return whichInstance.Model.Path;
        }

        public void SavePath(EntityKey instance, string filePath)
        {
            var writeableAttributeDictionary = instance.AttributeDictionary(ProxySchemaName, true);
            // This key equals FileNameAttributeName, which ResolvePath reads back.
            writeableAttributeDictionary["FileName"] = filePath;
        }
    }
}
