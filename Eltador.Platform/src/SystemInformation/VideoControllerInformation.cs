namespace Eltador.SystemInformation;

/// <summary>
/// Describes one video controller as the system reports it.
/// </summary>
public class VideoControllerInformation
{
    public string AdapterCompatibility { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Adapter memory in bytes; null when the system does not report it.
    /// </summary>
    public uint? AdapterRam { get; set; }

    public string VideoProcessor { get; set; }

    public string DriverDate { get; set; }

    public string DriverVersion { get; set; }
}
