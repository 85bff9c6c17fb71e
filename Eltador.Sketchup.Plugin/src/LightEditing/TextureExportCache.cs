/*
 * Writes textures into the export texture folder under unique names and remembers each written
 * path per MaterialKey, so a later request with the same key and an unchanged material reuses that
 * file instead of writing it again. BuildName asks TryGetName first; on a miss it writes the
 * texture and stores a CacheEntry, whose colorized subclass snapshots tint mode and color so a
 * changed tint forces a new file. Normalize separately copies an outside file once into the same
 * folder and remembers the result per source path. Initialize empties both maps but leaves the
 * name generator's used names untouched.
 */
using System;
using System.Collections.Generic;
using LightEditing;

namespace LightEditing
{
    public class TextureExportCache : IMaterialNameResolver
    {
        private readonly IFileSystem fileSystem;
        private readonly IFileCopier fileCopier;
        private readonly ILogger logger;
        private readonly ITextureExportSettings exportSettings;
        private readonly UniqueFileNameGenerator fileNameGenerator;
        private readonly Dictionary<MaterialKey, CacheEntry> entries = new Dictionary<MaterialKey, CacheEntry>();
        /// <summary>
        /// Keys ignore case, so two source paths that differ only in letter case share one copy. A
        /// stored null marks a copy that failed, and that copy is not retried.
        /// </summary>
        private readonly Dictionary<string, string> normalizedFiles = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public TextureExportCache(ITextureExportSettings settings, UniqueFileNameGenerator generator, IFileSystem files, IFileCopier copier, ILogger log)
        {
            exportSettings = settings;
            fileNameGenerator = generator;
            fileSystem = files;
            fileCopier = copier;
            logger = log;
        }


        private static readonly TexturePathBuilder PathBuilder = new TexturePathBuilder(StringTable.GetString2(9563), StringTable.GetString2(9441));
        
        public string BuildName(IComponent texture, MaterialKey key, bool colorize)
        {
            string cachedName;
            if (TryGetName(texture, key, colorize, out cachedName))
            {
                return cachedName;
            }

            // The texture's parent entity is read as its material; CacheEntry.Create and Matches
            // use its type, colorize mode and color.
            IMaterial material = (IMaterial) ((SketchupEntity) texture).Parent;

            string directory = exportSettings.PathToExportedTextures;
            fileSystem.CreateDirectory(directory);
            string sourceName = PathBuilder.GetFileName(texture.Filename);
            string exportName = PathBuilder.BuildFileName(directory, sourceName);
            // The name may end up with a different extension or a number added, so the path
            // written can differ from exportName.
            string uniqueName = CreateUniqueFileName(exportName);
            string path = System.IO.Path.Combine(directory, uniqueName);

            texture.Write(path, colorize);
            // Replaces any earlier entry for this key. This is what happens when a cached file no
            // longer matches the material, for example after its tint changed.
            entries[key] = CacheEntry.Create(material, colorize, path);

            return path;
        }

        public bool TryGetName(IComponent texture, MaterialKey key, bool colorize, out string name)
        {
            IMaterial material = (IMaterial) ((SketchupEntity) texture).Parent;

            CacheEntry entry;
            // A texture whose id value is 0 never hits the cache, so each BuildName call for it
            // writes a new file under a new unique name.
            if (((SketchupEntity) texture).Id.Value != 0
                && entries.TryGetValue(key, out entry)
                && entry.Matches(material, colorize))
            {
                name = entry.Filename;
                return true;
            }

            name = null;
            return false;
        }

        internal string CreateUniqueFileName(string fileName)
        {
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string extension = System.IO.Path.GetExtension(fileName);

            // One specific extension, compared without regard to case, is swapped for another
            // before a unique name is generated.
            if (string.Equals(StringTable.GetString2(9432), extension, StringComparison.InvariantCultureIgnoreCase))
            {
                extension = StringTable.GetString2(9441);
            }

            return fileNameGenerator.GenerateUniqueName(baseName, extension);
        }

        public string Normalize(string fileName)
        {
            string normalizedFile;

            // A missing source file is logged and gives null without being remembered, so it is
            // checked again on the next call. A failed copy is remembered as null and is not
            // retried.
            if (!normalizedFiles.TryGetValue(fileName, out normalizedFile))
            {
                if (!fileSystem.Exists(fileName))
                {
                    Log.Warning(logger, string.Format(StringTable.GetString2(9450), fileName));
                    return null;
                }

                // The target name is the source's base name plus a fixed suffix, with a fixed
                // extension whatever the source's extension was.
                string targetName = fileNameGenerator.GenerateUniqueName(System.IO.Path.GetFileNameWithoutExtension(fileName) + StringTable.GetString2(9543), StringTable.GetString2(9554));

                string directory = exportSettings.PathToExportedTextures;
                fileSystem.CreateDirectory(directory);
                string targetPath = System.IO.Path.Combine(directory, targetName);

                if (!fileCopier.TryCopy(fileName, targetPath))
                {
                    targetPath = null;
                }

                normalizedFiles[fileName] = normalizedFile = targetPath;
            }

            return normalizedFile;
        }

        public void Initialize()
        {
            entries.Clear();
            normalizedFiles.Clear();
        }

        /// <summary>
        /// Plain entry for textures cached without a tint snapshot; Create decides which kind to
        /// store.
        /// </summary>
        private class CacheEntry
        {
            public string Filename { get; private set; }

            /// <summary>
            /// When colorize is requested, this entry matches only a Textured material; without
            /// colorize it matches any material.
            /// </summary>
            public virtual bool Matches(IMaterial material, bool colorize)
            {
                if (colorize)
                {
                    return material.MaterialType == MaterialKind.Textured;
                }

                return true;
            }

            /// <summary>
            /// Textured materials and requests without colorize get a plain entry. Any other
            /// material with colorize gets a snapshot of its colorize mode and RGB color; FromRgb
            /// sets alpha to 255, so alpha is not part of the comparison.
            /// </summary>
            public static CacheEntry Create(IMaterial material, bool colorize, string fileName)
            {
                if (material.MaterialType == MaterialKind.Textured
                    || !colorize)
                {
                    return new CacheEntry {Filename = fileName};
                }

                return new ColorizedCacheEntry
                {
                    Filename = fileName,
                    ColorizeType = material.ColorizeType,
                    Color = System.Windows.Media.Color.FromRgb(material.Color.Red, material.Color.Green, material.Color.Blue),
                };
            }
        }

        private class ColorizedCacheEntry : CacheEntry
        {
            public ColorizeMode ColorizeType { get; set; }

            public System.Windows.Media.Color Color { get; set; }

            /// <summary>
            /// All four checks must pass: colorize is requested, the material is ColorizedTextured,
            /// and both the mode and the RGB color equal the snapshot. If red changes from 200 to
            /// 201, the colors differ, the entry misses, and BuildName writes a fresh file.
            /// </summary>
            public override bool Matches(IMaterial material, bool colorize)
            {
                if (!colorize)
                {
                    return false;
                }

                if (material.MaterialType != MaterialKind.ColorizedTextured)
                {
                    return false;
                }

                if (material.ColorizeType != ColorizeType)
                {
                    return false;
                }

                if (System.Windows.Media.Color.FromRgb(material.Color.Red, material.Color.Green, material.Color.Blue) != Color)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
