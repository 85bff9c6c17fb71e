/*
 * When constructed, writes the renderer resources for the active language into the company's
 * writable data folder. Display texts go to a CSV file, and images go to individual files under a
 * textures folder. All of the work runs in the constructor, and TextureOutputPath reports where
 * the images were written.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using CsvHelper;
using CsvHelper.Configuration;
using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;

namespace Eltador.EltadorSettings
{
    public class RendererResourcesUpdater
    {
        public string TextureOutputPath { get; }

        public RendererResourcesUpdater(ILanguagesProvider languagesProvider, ICompanyDirectoryProvider companyDirectoryProvider,
                                        IFileSystemProvider fileSystemProvider)
        {
            // Both resource sets are looked up in the assembly that contains LanguageManager.
            var assembly = typeof(LanguageManager).Assembly;

            var companyDataDirectory = Path.Combine(companyDirectoryProvider.GetWritableDirectory(), "Data");

            var localizationPath = Path.Combine(companyDataDirectory, "Localization");
            TextureOutputPath = Path.Combine(companyDataDirectory, "Textures", "Eltador");

            // The two true arguments let the set be loaded if needed and fall back to parent
            // cultures when the exact language has no resources.
            using (var resourceSet = new ResourceManager("Eltador.Localization.Renderer", assembly).GetResourceSet(languagesProvider.ActiveLanguage, true, true))
            {
                var outputPath = Path.Combine(localizationPath, "displayText.csv");
                fileSystemProvider.CreateDirectory(Path.GetDirectoryName(outputPath));

                // Null values are dropped, and line breaks become the two characters backslash and
                // n, so "A\r\nB" is written as "A\nB" on one CSV row. This query is lazy, so a
                // non-string entry fails only inside WriteRecords.
                var list = resourceSet.Cast<DictionaryEntry>()
                                      .Where(entry => entry.Value != null)
                                      .Select(entry => new { Key = (string)entry.Key, Value = ((string)entry.Value).Replace("\r\n", "\\n").Replace("\n", "\\n") });
                // Any failure while writing the CSV, including a bad entry, is swallowed. The file
                // may then be partial or absent.
                try
                {
                    using (var stream = fileSystemProvider.CreateText(outputPath))
                    {
                        var serializer = new CsvSerializer(stream, new Configuration(CultureInfo.InvariantCulture));

                        using (var writer = new CsvWriter(serializer))
                        {
                            writer.WriteRecords(list);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            using (var resourceSet = new ResourceManager("Eltador.Localization.RendererImages", assembly).GetResourceSet(languagesProvider.ActiveLanguage, true, true))
            {
                try
                {
                    // Images from an earlier run are removed first so none are left over; if
                    // deletion fails, the files are simply written over.
                    if (fileSystemProvider.DirectoryExists(TextureOutputPath))
                    {
                        fileSystemProvider.DeleteDirectory(TextureOutputPath, true);
                    }
                }
                catch
                {
                }

                foreach (DictionaryEntry entry in resourceSet)
                {
                    // The resource key serves as a relative path, so keys with folder parts create
                    // matching subfolders.
                    var outputPath = Path.Combine(TextureOutputPath, (string)entry.Key);
                    fileSystemProvider.CreateDirectory(Path.GetDirectoryName(outputPath));
                    // Only IOException is swallowed per file. Other errors, such as a value that
                    // is not a byte array, escape the constructor.
                    try
                    {
                        using (var stream = fileSystemProvider.OpenWrite(outputPath))
                        {
                            var data = (byte[])entry.Value;
                            stream.Write(data, 0, data.Length);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
