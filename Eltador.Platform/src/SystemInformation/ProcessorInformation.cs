namespace Eltador.SystemInformation;

/// <summary>
/// Describes one processor as the system reports it.
/// </summary>
public class ProcessorInformation
{
    public string Name { get; set; }

    public string Manufacturer { get; set; }

    /// <summary>
    /// Maximum clock speed in MHz; null when the system does not report it.
    /// </summary>
    public uint? MaxClockSpeed { get; set; }

    /// <summary>
    /// Null when the system does not report it.
    /// </summary>
    public uint? NumberOfCores { get; set; }
}
