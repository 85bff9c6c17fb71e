namespace Eltador.Tests;

public class LaunchConfigTests
{
    [Fact]
    public void SavedConfigLoadsBackAndAMissingOneIsNull()
    {
        // A fresh directory per run, so the first Load sees no saved config and must return null.
        var dir = Path.Combine(Path.GetTempPath(), "eltador-launch-" + Guid.NewGuid());
        Assert.Null(LaunchConfig.Load(dir));

        new LaunchConfig
        {
            EltadorApplicationFilePath = "/opt/eltador/Eltador.RendererHost.dll",
            AdditionalArguments = "--verbose",
            EnvironmentVariables = { ["ELTADOR_ENDPOINT"] = "http://127.0.0.1:5000", ["UNSET"] = null },
        }.Save(dir);
        var loaded = LaunchConfig.Load(dir);
        // Deleted before the asserts so a failing assert does not leave the directory behind.
        Directory.Delete(dir, true);

        Assert.Equal("/opt/eltador/Eltador.RendererHost.dll", loaded.EltadorApplicationFilePath);
        Assert.Null(loaded.DotnetExecutableFilePath);
        Assert.Equal("--verbose", loaded.AdditionalArguments);
        Assert.Equal("http://127.0.0.1:5000", loaded.EnvironmentVariables["ELTADOR_ENDPOINT"]);
        // A null value survives the round trip as a present key, since the indexer finds "UNSET"
        // after Load.
        Assert.Null(loaded.EnvironmentVariables["UNSET"]);
    }
}
