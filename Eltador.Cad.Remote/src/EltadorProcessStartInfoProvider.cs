using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Cad.Remote;

/// <summary>
/// Custom process start information provider for Eltador.
/// </summary>
public class EltadorProcessStartInfoProvider : IProcessStartInfoProvider {
    private readonly ILogger _logger;
    private readonly IFileSystemProvider _fileSystemProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="EltadorProcessStartInfoProvider"/> class.
    /// </summary>
    public EltadorProcessStartInfoProvider(ILogger logger, IFileSystemProvider fileSystemProvider) {
        _logger = logger;
        _fileSystemProvider = fileSystemProvider;
    }

    /// <inheritdoc />
    public ProcessStartInfo GetProcessStartInfo(string arguments) {
        var config = FindAndEvaluateLaunchConfig();

        // The builder returned here already holds "exec <dll>" for library launches, so caller and
        // configured arguments are appended after it, each separated by one space only when
        // something precedes it.
        var args = config.FullArguments;
        if (!string.IsNullOrEmpty(arguments)) {
            if (args.Length > 0)
                args.Append(' ');
            args.Append(arguments);
        }
        if (!string.IsNullOrEmpty(config.AdditionalArguments)) {
            if (args.Length > 0)
                args.Append(' ');
            args.Append(config.AdditionalArguments);
        }

        // Shell execution is off so that environment variables can be set; the renderer window is
        // shown only in debug builds.
        var info = new ProcessStartInfo {
            UseShellExecute = false,
            CreateNoWindow = !BuildMode.IsDebug
        };
        if (config.EnvironmentVariables != null)
            foreach (var environmentVariable in config.EnvironmentVariables)
                info.EnvironmentVariables[environmentVariable.Key] = environmentVariable.Value;
        info.FileName = config.ApplicationPath;
        info.Arguments = args.ToString();
        return info;
    }

    /// <summary>
    /// Tries each configuration mode in order and returns the first whose application file exists;
    /// a ".dll" is run through "dotnet exec", and a missing dotnet skips to the next mode rather
    /// than failing. Throws only when every mode is exhausted.
    /// </summary>
    private EvaluatedLaunchConfig FindAndEvaluateLaunchConfig() {
        foreach (var mode in GetConfigurationModes()) {
            // A mode without a config directory uses an empty default config, so it still yields
            // its default application path; a failed load gives null and the mode is skipped.
            var config = mode.ConfigDirectory != null ? LaunchConfig.Load(mode.ConfigDirectory) : new LaunchConfig();
            if (config == null)
                continue;

            // Unless the configuration specifically asks for the repo binary it should be ok to use the default executable:
            // We don't have to exactly match the Eltador.Cad.Base library version.
            if (string.IsNullOrEmpty(config.EltadorApplicationFilePath))
                config.EltadorApplicationFilePath = mode.DefaultEltadorApplicationFilePath;

            if (!string.IsNullOrEmpty(config.EltadorApplicationFilePath)) {
                // Relative paths from the config resolve against the current working directory,
                // not the config directory.
                string applicationPath = Path.GetFullPath(config.EltadorApplicationFilePath);

                if (_fileSystemProvider.Exists(applicationPath)) {
                    var arguments = new StringBuilder();
                    if (StringComparer.OrdinalIgnoreCase.Equals(Path.GetExtension(applicationPath), ".dll")) {
                        // This is a library, so use dotnet.

                        string dotnetPath = Path.GetFullPath(GetDotnetExecutable(config));
                        if (!_fileSystemProvider.Exists(dotnetPath)) {
                            _logger.LogWarning("Didn't find dotnet at " + dotnetPath);
                            continue;
                        }

                        _logger.LogInformation("Selected Eltador application: " + applicationPath);
                        _logger.LogInformation("Selected dotnet exe: " + dotnetPath);

                        arguments.Append("exec");
                        PasteArguments.AppendArgument(arguments, applicationPath);

                        applicationPath = dotnetPath;
                    }
                    else {
                        // This is an executable.
                        _logger.LogInformation("Selected Eltador application: " + applicationPath);
                    }

                    return new EvaluatedLaunchConfig {
                        ApplicationPath = applicationPath,
                        FullArguments = arguments,
                        AdditionalArguments = config.AdditionalArguments,
                        EnvironmentVariables = config.EnvironmentVariables
                    };
                }
            }
        }

        throw new Exception("Unable to locate a valid launch configuration.");
    }

    private class EvaluatedLaunchConfig {
        public string ApplicationPath { get; init; }
        public StringBuilder FullArguments { get; init; }
        public string AdditionalArguments { get; init; }
        public Dictionary<string, string> EnvironmentVariables { get; init; }
    }

    private class ConfigurationMode {
        public string ConfigDirectory { get; init; }
        public string DefaultEltadorApplicationFilePath { get; init; }
    }

    /// <summary>
    /// Modes come in pairs: one reads the launch config next to the expected layout, the next
    /// ignores any config and relies only on the default path there, so a config pointing elsewhere
    /// does not block the plain default. Order is priority.
    /// </summary>
    private static IEnumerable<ConfigurationMode> GetConfigurationModes() {
        // The directory of this assembly could be:
        // - A binary build location within the Eltador development repo
        // - The "lib" folder of an Eltador Desktop installation
        // - The "Plugin" folder of an external SDK client

        // The default executable may not be located at the usual places.
        string location = SpecialPaths.ThisAssemblyDir;

        // First attempt:
        // When running from the "Plugin" folder in an Eltador SDK client distro the default executable
        // should be located in the nearby "RendererHost" folder.
        {
            // GetDirectoryName of the assembly directory gives its parent, so "RendererHost" is a
            // sibling of the assembly's folder.
            string directory = Path.GetDirectoryName(location);
            yield return new ConfigurationMode {
                ConfigDirectory = directory,
                DefaultEltadorApplicationFilePath = Path.Combine(directory, "RendererHost", "Eltador.RendererHost.dll")
            };
        }
        {
            string directory = Path.GetDirectoryName(location);
            yield return new ConfigurationMode {
                DefaultEltadorApplicationFilePath = Path.Combine(directory, "RendererHost", "Eltador.RendererHost.dll")
            };
        }

        // Second attempt:
        // When running from the "lib" folder in an Eltador Desktop installation the default executable
        // should be located in the parent folder.
        {
            // Two levels up from the assembly directory, i.e. the parent of the folder containing
            // the assembly's folder.
            string directory = Path.GetDirectoryName(Path.GetDirectoryName(location));
            yield return new ConfigurationMode {
                ConfigDirectory = directory,
                DefaultEltadorApplicationFilePath = Path.Combine(directory, "Eltador.RendererHost.dll")
            };
        }
        {
            string directory = Path.GetDirectoryName(Path.GetDirectoryName(location));
            yield return new ConfigurationMode {
                DefaultEltadorApplicationFilePath = Path.Combine(directory, "Eltador.RendererHost.dll")
            };
        }

        // Third attempt:
        // When running from somewhere within the Eltador repo try to pick up the launch config and default
        // executable. Also, other binaries may hint us towards the configuration file.
        if (SpecialPaths.EltadorRepoRoot != null) {
            // Repo-root mode supplies only a config; it succeeds only if that config names an
            // application path.
            yield return new ConfigurationMode {
                ConfigDirectory = SpecialPaths.EltadorRepoRoot
            };
        }

        // DoNotVerify returns the path even if the folder does not exist yet; a missing config
        // there is handled by the loader.
        string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Eltador");
        yield return new ConfigurationMode {
            ConfigDirectory = config
        };

        if (SpecialPaths.EltadorRepoRoot != null) {
            // Last resort, built from the repo's console project output for the current build
            // configuration.
            yield return new ConfigurationMode {
                DefaultEltadorApplicationFilePath = Path.Combine(SpecialPaths.EltadorRepoRoot, "Source", "Eltador.Application.Console", "bin", BuildMode.Configuration, "net9.0", "Eltador.Application.Console.dll")
            };
        }
    }

    /// <summary>
    /// An explicit dotnet path in the config wins; otherwise only Windows and macOS have a fixed
    /// default, and other platforms throw, which escapes the mode loop.
    /// </summary>
    private static string GetDotnetExecutable(LaunchConfig config) {
        if (!string.IsNullOrEmpty(config.DotnetExecutableFilePath))
            return config.DotnetExecutableFilePath;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolderOption.DoNotVerify), "dotnet", "dotnet.exe");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
            return "/usr/local/share/dotnet/dotnet";
        }
        throw new Exception("Unable to locate a valid dotnet executable.");
    }
}
