/*
 * Parses the editor's arguments in one left-to-right pass. Options that take a value consume the
 * next argument, and every argument that is not an option is collected in Files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Eltador.CustomAssetEditor
{
    /// <summary>
    /// The editor's command line: --assetId &lt;guid&gt;, --language &lt;culture&gt;, --printOutputDirectory,
    /// --batchImport, --createNew (case-insensitive); any other argument is a file, the asset projects a batch import
    /// takes in.
    /// </summary>
    public class CommandLineOptions : ICommandLineOptions
    {
        public Guid? AssetId { get; private set; }

        public CultureInfo Language { get; private set; }

        public bool PrintOutputDirectory { get; private set; }

        public bool BatchImport { get; private set; }

        public bool CreateNew { get; private set; }

        public IReadOnlyList<string> Files { get; private set; } = Array.Empty<string>();

        /// <summary>
        /// An option that lacks its value, or whose value does not parse, throws <see cref="ArgumentException"/>.
        /// </summary>
        public static CommandLineOptions Parse(IReadOnlyList<string> args)
        {
            var options = new CommandLineOptions();
            var files = new List<string>();
            for (int i = 0; i < args.Count; i++)
            {
                // Only the option names are lowercased. Values and file paths keep their case.
                switch (args[i].ToLowerInvariant())
                {
                    case "--assetid":
                        // ++i moves past the value, so the loop does not treat it as a file, and
                        // args[i] in the message is that value. For example, "--assetId x" throws
                        // "\"x\" is no asset id.".
                        options.AssetId = Guid.TryParse(Value(args, ++i), out var assetId)
                            ? assetId
                            : throw new ArgumentException($"\"{args[i]}\" is no asset id.");
                        break;
                    case "--language":
                        try
                        {
                            // predefinedOnly rejects culture names that are not predefined. The
                            // resulting CultureNotFoundException is rethrown as ArgumentException.
                            options.Language = CultureInfo.GetCultureInfo(Value(args, ++i), predefinedOnly: true);
                        }
                        catch (CultureNotFoundException e)
                        {
                            throw new ArgumentException($"\"{args[i]}\" is no language.", e);
                        }
                        break;
                    case "--printoutputdirectory":
                        options.PrintOutputDirectory = true;
                        break;
                    case "--batchimport":
                        options.BatchImport = true;
                        break;
                    case "--createnew":
                        options.CreateNew = true;
                        break;
                    default:
                        // Any unrecognised argument, including an unknown "--" option, is taken as
                        // a file.
                        files.Add(args[i]);
                        break;
                }
            }

            options.Files = files;
            return options;
        }

        private static string Value(IReadOnlyList<string> args, int index)
        {
            // With the option as the last argument, index equals Count. For example, args
            // ["--language"] throws "--language needs a value.".
            return index < args.Count ? args[index] : throw new ArgumentException($"{args[index - 1]} needs a value.");
        }
    }
}
