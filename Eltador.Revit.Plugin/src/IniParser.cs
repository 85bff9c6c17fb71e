/*
 * Reads an INI file into a map keyed by section and key, both compared ignoring case, retrying the
 * read when it throws. TryGetSection then copies one section into a case-insensitive dictionary.
 * Lines before any header go into a "Root" section, a trimmed line wrapped in brackets starts a
 * new section, and other lines split at the first '='. A missing file, reads that keep failing, or
 * an absent section each make TryGetSection return false with section null.
 */
using Eltador.FileSystem;

using JetBrains.Annotations;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Eltador.Revit.Plugin
{
    [UsedImplicitly]
    public class IniParser
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public IniParser(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public bool TryGetSection(string iniFilePath, string sectionName, out Dictionary<string, string> section)
        {
            section = null;

            var parsed = ParseIniWithBackOff(iniFilePath);

            if (parsed == null || !parsed.Any())
            {
                return false;
            }

            // Section names are matched case-sensitively here, even though the map ignores case.
            // The map already holds each key once ignoring case, so the Adds below cannot collide.
            var sectionKeys = parsed.Keys.Where(k => k.Section == sectionName).ToList();

            if (!sectionKeys.Any())
            {
                return false;
            }

            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sectionKey in sectionKeys)
            {
                section.Add(sectionKey.Key, parsed[sectionKey]);
            }

            return true;
        }

        /// <summary>
        /// Makes up to four attempts and sleeps 200 ms after every failure, the last one included,
        /// so four failures wait 800 ms in total. Distinct exception messages are logged together
        /// as one error only after all attempts fail. A missing file returns null on the first
        /// attempt without retrying.
        /// </summary>
        private Dictionary<SectionPair, string> ParseIniWithBackOff(string iniPath)
        {
            var backOffCount = 0;
            var exceptionMessages = new List<string>();
            while (backOffCount < 4)
            {
                try
                {
                    return ParseIni(iniPath);
                }
                catch (Exception e)
                {
                    backOffCount++;
                    Thread.Sleep(TimeSpan.FromMilliseconds(200));
                    if (!exceptionMessages.Contains(e.Message))
                    {
                        exceptionMessages.Add(e.Message);
                    }
                }
            }

            exceptionMessages.Insert(0, $"An error occurred while accessing {iniPath}:\n");
            _logger.LogError(string.Join(Environment.NewLine, exceptionMessages));

            return null;
        }

        private Dictionary<SectionPair, string> ParseIni(string iniPath)
        {
            if (!_fileSystemProvider.Exists(iniPath))
            {
                _logger.LogWarning($"Ini '{iniPath}' is missing");
                return null;
            }

            var iniValuesBySection = new Dictionary<SectionPair, string>(SectionPair.DefaultComparer);
            string currentSection = null;

            using (var reader = new StreamReader(_fileSystemProvider.OpenRead(iniPath)))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    // Trimming comes after the blank check and removes only outer spaces. For
                    // example, "  key = v " becomes "key = v", which then splits into key "key "
                    // and value " v".
                    line = line.Trim();

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // "[Main]" gives the section "Main", and "[]" gives an empty section name.
                        currentSection = line.Substring(1, line.Length - 2);
                        line = reader.ReadLine();
                        continue;
                    }

                    // The limit of 2 splits only at the first '=', so "a=b=c" gives key "a" and
                    // value "b=c". A line with no '=' gives a key with a null value.
                    var lineArray = line.Split(new[] { '=' }, 2);

                    string value = null;
                    // "Root" is set only for entries before the first header and stays the section
                    // until a header appears.
                    if (currentSection == null)
                    {
                        currentSection = "Root";
                    }

                    var key = new SectionPair { Section = currentSection, Key = lineArray[0] };

                    if (lineArray.Length > 1)
                    {
                        value = lineArray[1];
                    }

                    // Duplicates are compared ignoring case in both section and key. The last
                    // value wins and a warning is logged.
                    if (iniValuesBySection.ContainsKey(key))
                    {
                        _logger.LogWarning($"Revit.ini malformed. Detected duplicate key: '{key}'");
                        iniValuesBySection[key] = value;
                    }
                    else
                    {
                        iniValuesBySection.Add(key, value);
                    }

                    line = reader.ReadLine();
                }
            }

            return iniValuesBySection;
        }

        /// <summary>
        /// Map key that pairs a section with a key; it is used with DefaultComparer so that both
        /// parts are compared ignoring case.
        /// </summary>
        private struct SectionPair
        {
            public string Key;
            public string Section;

            public override string ToString()
            {
                return $"[{Section}] {Key}";
            }

            private sealed class KeySectionEqualityComparer : IEqualityComparer<SectionPair>
            {
                public bool Equals(SectionPair x, SectionPair y)
                {
                    return string.Equals(x.Key, y.Key, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Section, y.Section, StringComparison.OrdinalIgnoreCase);
                }

                /// <summary>
                /// Combines the case-insensitive hashes of both fields to match Equals. The
                /// unchecked block lets the multiply by 397 wrap on overflow instead of throwing.
                /// </summary>
                public int GetHashCode(SectionPair obj)
                {
                    unchecked
                    {
                        return (StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key) * 397)
                               ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Section);
                    }
                }
            }

            public static IEqualityComparer<SectionPair> DefaultComparer { get; } = new KeySectionEqualityComparer();
        }
    }
}
