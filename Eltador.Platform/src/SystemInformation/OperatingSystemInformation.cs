namespace Eltador.SystemInformation;

/// <summary>
/// Describes the operating system as the system reports it.
/// </summary>
public class OperatingSystemInformation
{
    public string Name { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Physical memory visible to the operating system, in kilobytes; null when not reported.
    /// </summary>
    public ulong? TotalVisibleMemorySizeKb { get; set; }
}
