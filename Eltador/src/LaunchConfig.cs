/*
 * Loads and saves launch settings as JSON in a fixed file name under a caller-given directory.
 * Load returns null when that file is missing, and Save creates the directory first, then
 * overwrites any existing file.
 */
using Newtonsoft.Json;

namespace Eltador;

public class LaunchConfig
{
    private const string ConfigurationFileName = "eltador.launch.json";

    public string? EltadorApplicationFilePath { get; set; }

    public string? DotnetExecutableFilePath { get; set; }

    public string? AdditionalArguments { get; set; }

    public Dictionary<string, string?> EnvironmentVariables { get; set; } = new();

    public static LaunchConfig? Load(string basePath)
    {
        var filePath = Path.Combine(basePath, ConfigurationFileName);
        if (!File.Exists(filePath))
        {
            return null;
        }

        return JsonConvert.DeserializeObject<LaunchConfig>(File.ReadAllText(filePath));
    }

    public void Save(string basePath)
    {
        Directory.CreateDirectory(basePath);
        File.WriteAllText(Path.Combine(basePath, ConfigurationFileName), JsonConvert.SerializeObject(this));
    }
}
