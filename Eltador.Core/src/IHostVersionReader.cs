namespace Eltador
{
    /// <summary>
    /// Names the program that hosts the renderer and reads its version.
    /// </summary>
    public interface IHostVersionReader
    {
        string HostName { get; }

        string ReadHostVersion();
    }
}
