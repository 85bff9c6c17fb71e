/*
 * Reads an INI-style asset metadata file into section/key pairs and hands back the entries of one
 * requested section. TryLoad calls ReadAssetPropertiesFile, which retries GetLines when it throws.
 * GetLines parses the file, reaching it through the injected CommandData's Exists and OpenRead.
 * Keys are compared without case through IniKey's comparer, so parsing merges entries that differ
 * only in case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.ObjectBuilder2;

namespace App
{
    public class IniFileLoader
    {
        private readonly CommandData _fileProvider;
        private readonly ILogger2 _logSink;

        public IniFileLoader(CommandData fileProvider, ILogger2 logSink)
        {
            _fileProvider = fileProvider;
            _logSink = logSink;
        }

        /// <summary>
        /// Returns false with a null output when the file is missing, unreadable or empty, or when
        /// no entry's section exactly equals lookupValue.
        /// </summary>
        public bool TryLoad(string assetMetadataPath, string lookupValue,
            out Dictionary<string, string> assetPropertyCollection)
        {
            assetPropertyCollection = null;
            var assetProperties = ReadAssetPropertiesFile(assetMetadataPath);

            if (assetProperties == null || !assetProperties.Any()) 
                return false;

            // Section matching here is case-sensitive, unlike the comparer used while parsing; a
            // [metal] header does not match the lookup value Metal.
            var matchedProperties = assetProperties.Keys.Where(p => p.Section == lookupValue).ToList();

            if (!matchedProperties.Any()) 
                return false;
            
            assetPropertyCollection = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var key in matchedProperties)
            {
                // Add meets no duplicate here, because all matched entries share one section and
                // parsing already merged keys that are equal without case.
                assetPropertyCollection.Add(key.Key, assetProperties[key]);
            }
            
            return true;
        }

        /// <summary>
        /// Makes up to four attempts, pausing 200 ms after each failure and keeping each distinct
        /// exception message. After the fourth failure it logs those messages under one heading and
        /// returns null. A missing file raises no exception, so GetLines' null for it comes back at
        /// once, with no retry.
        /// </summary>
        private Dictionary<IniKey, string> ReadAssetPropertiesFile(string filePath)
        {
            var currentRetry = 0;
            var exceptionMessages = new List<string>();
            while (currentRetry < 4)
            {
                try
                {
                    var assetProperties = GetLines(filePath);
                    return assetProperties;
                }
                catch (System.Exception ex)
                {
                    currentRetry++;
                    Thread.Sleep(System.TimeSpan.FromMilliseconds(200));
                    if (!exceptionMessages.Contains(ex.Message))
                        exceptionMessages.Add(ex.Message);
                }
            }

            exceptionMessages.Insert(0, "Cannot read material properties from asset metadata with the following exceptions:");
            LogWriter.WriteErrors(_logSink, exceptionMessages.JoinStrings(System.Environment.NewLine));
            return null;
        }

        private Dictionary<IniKey, string> GetLines(string filePath)
        {
            if (!_fileProvider.Exists(filePath))
            {
                LogWriter.WriteWarnings(_logSink, $"Asset metadata file '{filePath}' doesn't exists.");
                return null;
            }

            var assetProperties = new Dictionary<IniKey, string> (IniKey.DefaultComparer);
            string lookupValue = null;
            using (var sr = new StreamReader(_fileProvider.OpenRead(filePath)))
            {
                var line = sr.ReadLine();
                while (line != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        line = sr.ReadLine();
                        continue;
                    }
                    // Only the whole line is trimmed; text around '=' is kept, so 'a = b' stores
                    // key 'a ' and value ' b'.
                    line = line.Trim();

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // A header such as [Wood] names the section for the lines that follow it;
                        // [] gives an empty section name.
                        lookupValue = line.Substring(1, line.Length - 2);
                    }
                    else
                    {
                        // Splits at the first '=' only: 'x=1=2' yields key 'x' and value '1=2',
                        // and a line with no '=' keeps a null value.
                        var splitLine = line.Split(new[] { '=' }, 2);
                        string value = null;
                        if (lookupValue == null)
                        {
                            // Entries that come before any header go to the General section.
                            lookupValue = "General";
                        }
                        var newEntry = new IniKey
                        {
                            Section = lookupValue,
                            Key = splitLine[0]
                        };
                        if (splitLine.Length > 1)
                        {
                            value = splitLine[1];
                        }
                        if (assetProperties.ContainsKey(newEntry))
                        {
                            // The later value wins, after a warning that names the section and
                            // key.
                            LogWriter.WriteWarnings(_logSink, "Entry duplicated for " + newEntry + ". Replacing existing value.");
                            assetProperties[newEntry] = value;
                        }
                        else
                        {
                            assetProperties.Add(newEntry, value);
                        }
                    }

                    line = sr.ReadLine();
                }
            }
            return assetProperties;
        }

        private struct IniKey
        {
            public string Key;
            public string Section;

            private static readonly IEqualityComparer<IniKey> _defaultComparer = new IniKeyComparer();

            public static IEqualityComparer<IniKey> DefaultComparer => _defaultComparer;

            public override string ToString()
            {
                return "[" + Section + "]" + Key;
            }

            private sealed class IniKeyComparer : IEqualityComparer<IniKey>
            {
                public bool Equals(IniKey x, IniKey y)
                {
                    return string.Equals(x.Key, y.Key, System.StringComparison.OrdinalIgnoreCase) &&
                           string.Equals(x.Section, y.Section, System.StringComparison.OrdinalIgnoreCase);
                }

                public int GetHashCode(IniKey obj)
                {
                    // Combines both case-insensitive hashes so that keys equal under Equals always
                    // hash alike.
                    return (System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key) * 397) ^ System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Section);
                }
            }
        }
    }
}
