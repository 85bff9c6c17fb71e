namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// The versions of the running Sollavex host, read once from the host API.
    /// </summary>
    public interface IHostVersionReader
    {
        int SollavexYear { get; }

        int SollavexCadVersion { get; }

        int SollavexSdkVersion { get; }

        int SollavexServicePack { get; }
    }
}
